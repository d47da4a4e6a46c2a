/*
 * Plugin-level request identifiers; Capture is 0, so an unset value reads as Capture, unlike the
 * line camera enums' None.
 */
namespace Belsarel.VI.Core.Imaging.Plugin
{
    public enum RequestId
    {
        Capture,
        CaptureCompleted,
        Terminate,
        TerminateCompleted
    }
}
