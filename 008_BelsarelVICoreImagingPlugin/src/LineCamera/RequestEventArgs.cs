using System;

namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera
{
    /// <summary>
    /// リクエスト処理のイベント引数。
    /// </summary>
    public class RequestEventArgs : EventArgs
    {
        /// <summary>
        /// エラーコードを表します。
        /// </summary>
        public int ErrorCode { get; set; }
    }
}
