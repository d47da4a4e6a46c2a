using System;

namespace Belsarel.VI.Core.Imaging.Plugin.AreaCamera.OmronSentech.Test.Host.Camera
{
    /// <summary>
    /// イベント引数
    /// </summary>
    public class ImageEventArgs : EventArgs
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ImageEventArgs()
        {
            // A new instance defaults to ErrorCode -1 and empty data; a producer must set
            // ErrorCode to 0 for the frame to count as a success.
            FrameID = 0;

            Data = new byte[0];

            Width = 0;
            Height = 0;
            Channels = 0;
            Depth = 0;

            ErrorCode = -1;
            ErrorMsg = String.Empty;
        }

        /// <summary>
        /// フレームID
        /// </summary>
        public int FrameID { get; set; }

        /// <summary>
        /// 画像データ
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// 画像の幅
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// 画像の高さ
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// 画像チャンネル数
        /// </summary>
        public int Channels { get; set; }

        /// <summary>
        /// 画像深度
        /// </summary>
        public int Depth { get; set; }

        /// <summary>
        /// エラー情報
        /// </summary>
        public int ErrorCode { get; set; }

        public string ErrorMsg { get; set; }

    }
}
