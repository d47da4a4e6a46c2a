/*
 * Wraps one camera object behind a single facade. CameraOpen tries each defined CameraKind, keeps
 * the first camera that reports itself open, and subscribes to its capture event. Frames and
 * errors raised by that camera pass through GetCameraEvent and are re-raised as CaptureEndEvent,
 * with a null argument replaced by an error argument. The held camera is the shared state.
 * CameraOpen must succeed before CaptureStart or CaptureSnap, which throw otherwise, and IsRun
 * records whether capture was started.
 */
namespace Belsarel.VI.Core.Imaging.Plugin.AreaCamera.OmronSentech.Test.Host.Camera
{
    /// <summary>
    /// カメラ前段処理
    /// </summary>
    public class GigeCamControl
    {
        /// <summary>
        /// カメラの種類
        /// </summary>
        public enum CameraKind
        {
            /// <summary>
            /// シンテック
            /// </summary>
            Sentech = 0,
        }

        /// <summary>
        /// カメラの制御の種類
        /// </summary>
        private GigeCamBase _camctrl;

        /// <summary>
        /// カメラ撮像完了イベント
        /// </summary>
        public event EventHandler<ImageEventArgs> CaptureEndEvent;

        /// <summary>
        /// カメラオープン有無
        /// </summary>
        public bool IsOpen
        {
            get
            {
                // True from a camera object accepted by CameraOpen until CameraClose.
                return (_camctrl != null);
            }
        }

        /// <summary>
        /// カラー画像
        /// </summary>
        public bool IsColor
        {
            get
            {
                // Without an open camera, IsColor reports false and Width and Height report 0, so
                // callers can read them before CameraOpen without a null check.
                if (_camctrl == null)
                    return false;
                else
                    return _camctrl.IsColor;
            }

        }

        /// <summary>
        /// 画像の横幅
        /// </summary>
        public long Width 
        {
            get
            {
                if (_camctrl == null)
                    return 0;
                else
                    return _camctrl.Width;
            }
        }

        /// <summary>
        /// 画像の縦幅
        /// </summary>
        public long Height
        {
            get
            {
                if (_camctrl == null)
                    return 0;
                else
                    return _camctrl.Height;
            }
        }

        /// <summary>
        /// カメラ監察が開始したかどうか
        /// </summary>
        public bool IsRun { get; set; }

        /// <summary>
        /// Nothing is created here; the camera object exists only after a successful CameraOpen.
        /// </summary>
        public GigeCamControl()
        {
        }

        /// <summary>
        /// カメラオープン
        /// </summary>
        /// <param name="ip">カメラのIPアドレス</param>
        /// <returns>成功、失敗</returns>
        public bool CameraOpen(string ip)
        {
            bool bRet = false;
            // IsRun is cleared at every open attempt, so a freshly opened camera is never treated
            // as capturing.
            IsRun = false;

            // Kinds are tried in enum order and the loop stops at the first camera that opens;
            // Sentech is the only kind defined, so there is one attempt.
            foreach (CameraKind type in System.Enum.GetValues(typeof(CameraKind)))
            {
                GigeCamBase cam = null;
                if (CameraKind.Sentech == type)
                {
                    try
                    {
                        // The Sentech constructor opens the device itself, so any exception it
                        // throws (no device, no IP match, API init failure) counts as this kind
                        // not being found.
                        cam = new GigeCamSentech(ip);
                    }
                    catch
                    {
                        cam = null;
                    }
                }
                // A constructed object is kept only if it also reports IsOpen, so a half-opened
                // camera is discarded.
                if (cam != null && cam.IsOpen)
                {
                    _camctrl = cam;
                    // Subscribing here is what lets frames from the device reach CaptureEndEvent
                    // subscribers via GetCameraEvent.
                    _camctrl.GetCameraEvent += new EventHandler<ImageEventArgs>(GetCameraEvent);
                    break;
                }
            }
            // Success is judged only by whether a camera object is held.
            if (_camctrl != null)
                bRet = true;
            return bRet;
        }

        /// <summary>
        /// カメラクローズ
        /// </summary>
        public void CameraClose()
        {
            // The bool returned by CloseCam is not checked; the reference is dropped either way,
            // so IsOpen becomes false even if closing failed.
            _camctrl?.CloseCam();
            _camctrl = null;
        }

        /// <summary>
        /// 連続取り込み開始の処理
        /// </summary>
        public void CaptureStart()
        {
            // Throws before any device call, so a caller that skipped CameraOpen gets a clear
            // error instead of a silent no-op.
            if (_camctrl == null)
            {
                throw new Exception("カメラ取り込みエラー　オープンしていません。");
            }
            try
            {
                _camctrl?.StartGrab(0);
                IsRun = true;
            }
            catch (Exception)
            {
                // The device's own exception is replaced by this generic one, and IsRun stays
                // false because the line that sets it was not reached.
                throw new Exception("画像取り込み開始失敗");
            }
        }

        /// <summary>
        /// 1枚取り込み開始の処理
        /// </summary>
        public void CaptureSnap()
        {
            if (_camctrl == null)
            {
                throw new Exception("カメラ取り込みエラー　オープンしていません。");
            }
            try
            {
                _camctrl?.StartSnap();
                // A single-frame start also sets IsRun, so a later CaptureStop is still issued for
                // it.
                IsRun = true;
            }
            catch (Exception)
            {
                throw new Exception("画像1枚取り込み開始失敗");
            }
        }

        /// <summary>
        /// 連続取り込み停止の処理
        /// </summary>
        public void CaptureStop()
        {
            // IsRun is cleared before stopping, so it reads false even if the device stop fails.
            IsRun = false;
            _camctrl?.StopGrab();
        }

        /// <summary>
        /// カメラ撮像完了イベント処理
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベント引数</param>
        private void GetCameraEvent(object sender, ImageEventArgs e)
        {
            try
            {
                if (e != null)
                {
                    // Subscribers receive the camera object as sender, not this controller.
                    CaptureEndEvent?.Invoke(sender, e);
                }
                else
                {
                    // A null argument is turned into an error argument with ErrorCode -3 so
                    // subscribers always get a non-null value.
                    ImageEventArgs imgArg = new ImageEventArgs();
                    imgArg.ErrorCode = -3;
                    imgArg.ErrorMsg = "カメラ取り込み情報空";
                    if (CaptureEndEvent != null)
                    {
                        CaptureEndEvent(sender, imgArg);
                    }
                }
            }
            catch
            {
                // This branch also catches exceptions thrown by CaptureEndEvent subscribers, which
                // then receive a second call carrying an error argument.
                ImageEventArgs imgArg = new ImageEventArgs();
                imgArg.ErrorCode = -3;
                imgArg.ErrorMsg = "カメラ取り込みオーバーラップ処理エラー";
                if (CaptureEndEvent != null)
                {
                    CaptureEndEvent(sender, imgArg);
                }
            }
        }
    }
}
