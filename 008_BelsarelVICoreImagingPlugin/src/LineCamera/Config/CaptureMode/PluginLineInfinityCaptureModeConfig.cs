/*
 * Settings for an endless line capture. It adds an overlap height to the base settings and reports
 * LineCameraInfinity as its mode, and the camera manager never ends its continuous reader on a
 * frame count.
 */
namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera.Config.CaptureMode
{
    /// <summary>
    /// 無限撮像モード専用のConfig
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class PluginLineInfinityCaptureModeConfig : PluginLineCaptureModeConfig
    {
        /// <summary>
        /// オーバーラップ画像高さ
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "overlapImageHeight")]
        public int OverlapImageHeight { get; set; }

        /// <summary>
        /// 撮像カウント（無限撮影モードのため常に０）
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "captureCount")]
        public int CaptureCount
        {
            // Always reads 0 and the setter discards its value, so a deserialized or assigned
            // count has no effect and the serialized value is 0.
            get { return 0; }
            set { }
        }

        public PluginLineInfinityCaptureModeConfig(
            string ipAddress,
            int imageHeight,
            int overlapImageHeight) : base(ipAddress, imageHeight)
        {
            OverlapImageHeight = overlapImageHeight;
        }

        /// <summary>
        /// インターフェースの指定
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public override PluginCaptureMode PluginCaptureMode => PluginCaptureMode.LineCameraInfinity;
    }
}
