using Belsarel.VI.Core.Imaging.Plugin.LineCamera.Config;
using Belsarel.VI.Core.Imaging.Plugin.LineCamera.Config.CaptureMode;

namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera {
    /// <summary>
    /// Plugin camera capture config view event args.
    /// </summary>
    public class PluginLineCameraCaptureConfigViewEventArgs {
        /// <summary>
        /// Camera config.
        /// </summary>
        public CameraConfig CameraConfig { get; }
        /// <summary>
        /// Capture mode config.
        /// </summary>
        public IPluginLineCaptureModeConfig CaptureModeConfig { get; }

        /// <summary>
        /// Plugin camera capture config view event args ctor.
        /// </summary>
        /// <param name="cameraConfig"></param>
        /// <param name="captureModeConfig"></param>
        public PluginLineCameraCaptureConfigViewEventArgs(CameraConfig cameraConfig, IPluginLineCaptureModeConfig captureModeConfig) {
            // Both settings are stored exactly as passed, with no null check, so a listener may
            // receive null for either.
            CameraConfig = cameraConfig;
            CaptureModeConfig = captureModeConfig;
        }
    }
}
