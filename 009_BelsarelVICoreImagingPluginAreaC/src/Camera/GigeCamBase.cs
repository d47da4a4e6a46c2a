using System;
namespace Belsarel.VI.Core.Imaging.Plugin.AreaCamera.OmronSentech.Test.Host.Camera
{
    /// <summary>
    /// カメラ制御ベースクラス
    /// </summary>
    public abstract class GigeCamBase
    {
        /// <summary>
        /// カメラオープン有無
        /// </summary>
        public bool IsOpen { get; set; }

        /// <summary>
        /// 幅
        /// </summary>
        public long Width { get; set; }

        /// <summary>
        /// 高さ
        /// </summary>
        public long Height { get; set; }

        /// <summary>
        /// モノクロ、カラー
        /// </summary>
        public bool IsColor { get; set; }

        /// <summary>
        /// コールバックのフレームカウンタ
        /// </summary>
        public long Framecnt { get; set; }

        /// <summary>
        /// カメラ取込完了イベント
        /// </summary>
        public event EventHandler<ImageEventArgs> GetCameraEvent;

        /// <summary>
        /// カメラクローズ
        /// </summary>
        public virtual bool CloseCam() { return false;}

        /// <summary>
        /// 連続取り込み開始
        /// </summary>
        public virtual void StartGrab(int cnt) { }

        /// <summary>
        /// 1枚取り込み開始
        /// </summary>
        public virtual void StartSnap() { }

        /// <summary>
        /// 連続取り込み停止
        /// </summary>
        public virtual void StopGrab() { }

        /// <summary>
        /// カメラ情報取得(int64用)
        /// </summary>
        /// <param name="featureName">取得項目名</param>
        /// <param name="value">下限値、常に０</param>
        /// <returns>成功、失敗</returns>
        public virtual bool GetIntValue(string featureName, out long value) 
        {
            // Base versions report failure with a zero value; derived classes override what they
            // support.
            value = 0;
            return false;
        }

        /// <summary>
        /// カメラ情報取得(float用)
        /// </summary>
        /// <param name="featureName">取得項目名</param>
        /// <param name="value">下限値、常に０</param>
        /// <returns>成功、失敗</returns>
        public virtual bool GetIntValue(string featureName, out float value)
        {
            value = 0;
            return false;
        }

        /// <summary>
        /// カメラ情報設定
        /// </summary>
        /// <param name="featureName">設定項目名</param>
        /// <param name="value">設定値</param>
        /// <returns>成功、失敗</returns>
        public virtual bool SetIntValue(string featureName, long value) { return false; }

        /// <summary>
        /// カメラ情報設定
        /// </summary>
        /// <param name="featureName">設定項目名</param>
        /// <param name="value">設定値</param>
        /// <returns>成功、失敗</returns>
        public virtual bool SetFloatValue(string featureName, float value) { return false; }

        /// <summary>
        /// カメラ情報設定
        /// </summary>
        /// <param name="featureName">設定項目名</param>
        /// <param name="value">設定値</param>
        /// <returns>成功、失敗</returns>
        public virtual bool SetStrValue(string featureName, string value) { return false; }

        /// <summary>
        /// カメラトリガ発動
        /// </summary>
        public virtual void SetTrigger() { }

        /// <summary>
        /// 撮像完了コールバック
        /// </summary>
        /// <param name="e">カメラ情報イベントクラス</param>
        protected virtual void OnImageCaptured(ImageEventArgs e)
        {
            // Raised on the camera's callback thread; handlers run there and should not block.
            GetCameraEvent?.Invoke(this, e);
        }

    }
}
