/*
 * Settings for a line capture that ends after a set number of frames. It adds an overlap height
 * and a capture count to the base settings and reports LineCameraFinite as its mode.
 */
namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera.Config.CaptureMode
{
    /// <summary>
    /// 指定部分を撮像するモード専用のConfig
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class PluginLineFiniteCaptureModeConfig : PluginLineCaptureModeConfig
    {
        /// <summary>
        /// オーバーラップ画像高さ
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "overlapImageHeight")]
        public int OverlapImageHeight { get; set; }

        /// <summary>
        /// 撮像カウント（０の時は無限撮影モード）
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "captureCount")]
        public int CaptureCount { get; set; }

        /// <summary>
        /// In the camera manager a count of exactly 1 is served by single-shot requests. Any other
        /// count uses the continuous reader, which the manager ends once the number of frames it
        /// has returned reaches or passes this count.
        /// </summary>
        public PluginLineFiniteCaptureModeConfig(
            string ipAddress,
            int imageHeight,
            int overlapImageHeight,
            int captureCount) : base(ipAddress, imageHeight)
        {
            OverlapImageHeight = overlapImageHeight;
            CaptureCount = captureCount;
        }

        /// <summary>
        /// インターフェースの指定
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public override PluginCaptureMode PluginCaptureMode => PluginCaptureMode.LineCameraFinite;
    }
}
