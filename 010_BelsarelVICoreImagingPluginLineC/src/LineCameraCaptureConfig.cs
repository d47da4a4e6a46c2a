/*
 * Immutable line-camera capture settings: the number of images, the full image height and the rows
 * shared with the previous image. Nothing is validated here; AcapLib2Capture.CamConfig rejects any
 * height that is not greater than the overlap.
 */
namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera.Jai.Host.Camera
{
    /// <summary>
    /// ラインカメラの撮像設定（撮像枚数、画像高さ、オーバーラップ高さ）
    /// </summary>
    public class LineCameraCaptureConfig
    {
        /// <summary>
        /// 撮像枚数（0 は停止まで連続撮像）
        /// </summary>
        public int CaptureCount { get; }

        /// <summary>
        /// The full output height, including the overlap rows.
        /// </summary>
        public int ImageHeight { get; }

        /// <summary>
        /// 前の画像と重ねる行数
        /// </summary>
        public int OverlapImageHeight { get; }

        public LineCameraCaptureConfig(int captureCount, int imageHeight, int overlapImageHeight)
        {
            CaptureCount = captureCount;
            ImageHeight = imageHeight;
            OverlapImageHeight = overlapImageHeight;
        }
    }
}
