/*
 * Configures area capture for a line camera, keeping the base line-capture settings and reporting
 * the line-camera area capture mode.
 */
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera.Config.CaptureMode
{
    [DataContract]
    public class PluginLineCaptureAreaModeConfig : PluginLineCaptureModeConfig
    {
        /// <summary>
        /// The mode is fixed by this type, so it is left out of serialized data.
        /// </summary>
        [IgnoreDataMember]
        public override PluginCaptureMode PluginCaptureMode => PluginCaptureMode.LineCameraArea;

        public PluginLineCaptureAreaModeConfig(string ipAddress, int imageHeight)
            : base(ipAddress, imageHeight)
        {

        }
    }
}
