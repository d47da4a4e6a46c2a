/*
 * Capture configuration for a line camera: a read-only capture mode plus a settable address and
 * image height.
 */
namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera.Config.CaptureMode
{
    public interface IPluginLineCaptureModeConfig
    {

        PluginCaptureMode PluginCaptureMode { get; }

        string IpAddress { get; set; }

        int ImageHeight { get; set; }
    }

}
