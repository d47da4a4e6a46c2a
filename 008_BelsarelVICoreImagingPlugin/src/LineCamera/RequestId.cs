/*
 * Operations a line camera request can name; None is 0, so it is the enum's default value.
 */
namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera
{
    public enum RequestId
    {
        None,

        InitializeCamera,
        TerminateCamera,
        Capture,
        ContinuousCapture,
        FinishContinuousCapture
    }
}
