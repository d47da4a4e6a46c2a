/*
 * Wraps an AcapLib2Capture line-camera driver behind open, configure, start and stop calls, and
 * turns its native callback events into a single CaptureEndEvent. The expected order is
 * CameraOpen, then CameraConfig, then CaptureStart, then CaptureStop and CameraClose. CameraOpen
 * registers MyCallBackProc with the driver. That callback runs for each grab event and raises
 * CaptureEndEvent either with the captured image or with an ImageEventArgs carrying ErrorCode -3.
 * The last accepted LineCameraCaptureConfig is shared state: it supplies the capture count for
 * CaptureStart and the value of Overlap.
 */
using System;
using System.IO;
using System.Reflection;
using Belsarel.VI.Core.Imaging.Plugin.AreaCamera.OmronSentech.Test.Host.Camera;


namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera.Jai.Host.Camera
{
    public class AvalCamControl
    {
        public enum CameraKind
        {
            Sentech = 0,
        }


        private AcapLib2Capture _camctrl = new AcapLib2Capture();


        /// <summary>
        /// Holds the delegate handed to native code as a function pointer, so the delegate stays
        /// reachable as long as this object does.
        /// </summary>
        private AcapLib2Capture.AcapCallBackProc? Proc;

        public event EventHandler<ImageEventArgs>? CaptureEndEvent;


        public bool IsOpen
        {
            get
            {
                if (_camctrl == null) { return false; }
                return _camctrl.IsOpen;
            }
        }

        public long Width
        {
            get
            {
                if (_camctrl == null) { return 0; }
                return _camctrl.Width;
            }
        }

        public long Height
        {
            get
            {
                if (_camctrl == null) { return 0; }
                return _camctrl.Height;
            }
        }

        public long Overlap
        {
            get
            {
                // Reports the overlap of the last accepted config, or of the default one if
                // CameraConfig has not succeeded yet.
                if (_config == null) { return 0; }
                return _config.OverlapImageHeight;
            }
        }

        public bool IsRun { get; set; }

        /// <summary>
        /// Default config used until CameraConfig replaces it.
        /// </summary>
        private LineCameraCaptureConfig _config = new LineCameraCaptureConfig(0, 1000, 50);


        public AvalCamControl()
        {
        }



        public bool CameraOpen()
        {
            var ret = false;

            IsRun = false;

            // The driver settings file is looked for as Camera.ini beside the entry assembly.
            var val = Assembly.GetEntryAssembly()?.Location ?? string.Empty;
            var cameraconf = Path.Combine(Path.GetDirectoryName(val) ?? string.Empty, "Camera.ini");

            _camctrl.CameraOpen(cameraconf, 0, 1);


            // The callback is registered only when the open succeeded; otherwise the method
            // returns false and no events will arrive.
            if (_camctrl.IsOpen)
            {
                Proc = MyCallBackProc;
                var ptr = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(Proc);

                _camctrl.SetCallback(ptr);
                ret = true;
            }
            return ret;
        }

        public void CameraClose()
        {

            //关闭相机
            _camctrl?.CloseCam();
        }


        public void CameraConfig(LineCameraCaptureConfig config)
        {
            if (_camctrl == null)
            {
                throw new Exception("カメラ設定エラー　オープンしていません。");
            }

            // Overlap equal to the image height is accepted; only a larger value is rejected, and
            // a rejected config is not kept.
            if (config.OverlapImageHeight > config.ImageHeight)
            {
                throw new Exception("画像高さよりオーバーラップが大きい。");
            }

            // A driver failure is rethrown as a plain Exception carrying only the message, and
            // _config keeps its previous value.
            try
            {
                _camctrl.CamConfig(config);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            _config = config;
        }

        public void CaptureStart()
        {
            if (_camctrl == null)
            {
                throw new Exception("カメラ取り込みエラー　オープンしていません。");
            }
            try
            {
                // A return of 0 counts as failure; the -3 fallback applies only when _camctrl is
                // null.
                int ret = _camctrl?.CaptureImage(_config.CaptureCount) ?? -3;
                if (ret == 0)
                {
                    throw new Exception("画像取り込み開始失敗");
                }
                IsRun = true;

            }
            catch (Exception)
            {
                throw new Exception("画像取り込み開始失敗");
            }
        }

        public void CaptureStop()
        {
            // IsRun is cleared before the driver is told to stop.
            IsRun = false;
            _camctrl?.GrabStop();
        }


        public void MyCallBackProc(int nCH, uint ulEvent, int nFrame, int nIndex)
        {
            // The raw event code is cast to Midalor.CallBackEvents; unknown values fall to the
            // default case and are ignored.
            var id = (Midalor.CallBackEvents)ulEvent;

            switch (id)
            {
                case Midalor.CallBackEvents.GRABSTART:
                    break;
                case Midalor.CallBackEvents.GRABEND:
                    {
                        // Fetches the finished frame by channel, index and frame number, then
                        // forwards it, null included.
                        ImageEventArgs? imgEvent = _camctrl?.GetCallBackCapture(nCH, nIndex, nFrame);
                        GetCameraEvent(this, imgEvent);
                        break;
                    }
                // This event only stops the grab and raises no CaptureEndEvent.
                case Midalor.CallBackEvents.GRABEND_LOADSTOP:
                    {
                        _camctrl.GrabStop();
                        break;
                    }
                case Midalor.CallBackEvents.TIMEOUT:
                    {
                        var args = new ImageEventArgs();
                        args.ErrorCode = -3;
                        args.ErrorMsg = "カメラ取り込みタイムアウト";
                        CaptureEndEvent?.Invoke(this, args);
                        break;
                    }
                default:
                    break;
            }
        }


        /// <summary>
        /// Raises CaptureEndEvent with the fetched image, or with a -3 error when the fetch
        /// returned null. If a subscriber throws, the catch block raises a second -3 event for the
        /// same frame.
        /// </summary>
        private void GetCameraEvent(object sender, ImageEventArgs? e)
        {
            try
            {
                if (e != null)
                {
                    CaptureEndEvent?.Invoke(sender, e);
                }
                else
                {
                    var args = new ImageEventArgs();
                    args.ErrorCode = -3;
                    args.ErrorMsg = "カメラ取り込み情報空";
                    CaptureEndEvent?.Invoke(sender, args);
                }
            }
            catch
            {
                var args = new ImageEventArgs();
                args.ErrorCode = -3;
                args.ErrorMsg = "カメラ取り込みオーバーラップ処理エラー";
                CaptureEndEvent?.Invoke(sender, args);
            }
        }

    }
}
