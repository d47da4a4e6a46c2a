/*
 * Abstract base holding the IP address and image height that every line capture mode shares.
 * Subclasses supply the mode through PluginCaptureMode, which is kept out of serialization because
 * each subclass derives it from its own type.
 */
namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera.Config.CaptureMode
{
    /// <summary>
    /// 撮像モード専用のConfig
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public abstract class PluginLineCaptureModeConfig : IPluginLineCaptureModeConfig
    {
        /// <summary>
        /// IPアドレス
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "ipAddress")]
        public string IpAddress { get; set; }

        /// <summary>
        /// 画像高さ
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "imageHeight")]
        public int ImageHeight { get; set; }

        /// <summary>
        /// Both values are stored as given, with no checks on the address format or the height.
        /// </summary>
        public PluginLineCaptureModeConfig(
            string ipAddress,
            int imageHeight)
        {
            IpAddress = ipAddress;
            ImageHeight = imageHeight;
        }

        /// <summary>
        /// インターフェースの指定
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public abstract PluginCaptureMode PluginCaptureMode { get; }
    }
}
