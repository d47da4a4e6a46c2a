/*
 * Data contract whose ipAddress member selects the camera to open; empty means the first detected
 * camera.
 */
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Imaging.Plugin.AreaCamera.OmronSentech.Test.Host
{
    [DataContract]
    public class CameraConfig
    {
        [DataMember(Name = "ipAddress")]
        public string IpAddress { get; set; } = string.Empty;
    }
}
