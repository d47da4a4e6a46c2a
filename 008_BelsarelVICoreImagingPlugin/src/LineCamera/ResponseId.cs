/*
 * Same names in the same order as the line camera RequestId, so matching members share values 0 to
 * 5.
 */
namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera
{
    public enum ResponseId
    {
        None,

        InitializeCamera,
        TerminateCamera,
        Capture,
        ContinuousCapture,
        FinishContinuousCapture
    }
}
