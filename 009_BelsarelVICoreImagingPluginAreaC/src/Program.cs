/*
 * Hosts one Sentech camera as an image-device plugin process. Main builds a
 * PluginImageDeviceCommunicator from its command-line arguments, hooks capture and terminate
 * requests, opens the camera named in Config/camera.config, and starts continuous capture before
 * running the communicator. Each frame the camera delivers is turned into a CaptureImageEventArgs
 * and stored in CaptureImage under LockCaptureImage, replacing any stored frame not yet taken. A
 * capture request waits about one second at most for a stored frame, copies it into the request's
 * arguments and clears it, so each stored frame answers one request at most.
 */
using Belsarel.VI.Core.Imaging.Plugin;
using Belsarel.VI.Core.Imaging.Plugin.AreaCamera.OmronSentech.Test.Host.Camera;
using Belsarel.VI.Core.Imaging.Plugin.LineCamera;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Serialization;

namespace Belsarel.VI.Core.Imaging.Plugin.AreaCamera.OmronSentech.Test.Host
{
    internal class Program
    {
        /// <summary>
        /// Created in Intialize and shared by all the handlers below.
        /// </summary>
        private static GigeCamControl GigeCaptureDevice = null;

        private static readonly int OpenErrorCode = -1;          //カメラオープンエラー値
        private static readonly int PrmErrorCode = -2;　　　　　  //パラメタ設定エラー値
        /// <summary>
        /// Same value the camera classes put in ErrorCode for capture faults and disconnects; it is
        /// what capture requests receive on failure.
        /// </summary>
        private static readonly int CaptureErrorCode = -3;        //撮像エラー値

        /// <summary>
        /// カメラ設定ファイルパス
        /// </summary>
        private static readonly string ConfigFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "camera.config");

        /// <summary>
        /// 画像取り込み中オブジェクト
        /// </summary>
        private static readonly object LockCaptureImage = new object();
        /// <summary>
        /// 撮像処理呼び出し側の制御をキャプチャー
        /// </summary>
        private static CaptureImageEventArgs CaptureImage;

        /// <summary>
        /// 撮像成功ログ出力有極制御クラス
        /// </summary>
        private static readonly LogOuputUtility CaptureSuccessLog = new LogOuputUtility(TimeSpan.FromMinutes(1));
        /// <summary>
        /// 撮像完了コールバックログ出力有極制御クラス
        /// </summary>
        private static readonly LogOuputUtility CaptureEndEventLog = new LogOuputUtility(TimeSpan.FromMinutes(1));

        /// <summary>
        /// The first three arguments are required; with fewer, indexing throws before anything
        /// starts.
        /// </summary>
        private static async Task Main(string[] args)
        {
            string manageHost = args[0];
            string communicateHost = args[1];
            string communicateKey = args[2];
            string communicateOption = null;
            if (args.Length > 3)
            {
                communicateOption = args[3];
            }

            using PluginImageDeviceCommunicator communicator = new PluginImageDeviceCommunicator(
                manageHost,
                communicateHost,
                communicateKey,
                communicateOption,
                10000
            );

            // Handlers are attached before the camera starts and before StartAsync, so no request
            // is missed.
            communicator.CaptureRequested += OnCaptureRequested;
            communicator.TerminateRequested += OnTerminateRequested;

            //カメラ初期化
            Intialize();

            //カメラ動作開始
            RunCameraCapture();

            // The camera is already capturing while the communicator runs.
            await communicator.StartAsync();
        }

        /// <summary>
        /// 初期化処理。
        /// </summary>
        private static void Intialize()
        {
            LogManager.Logger.Information("初期化処理開始。");

            GigeCaptureDevice = new GigeCamControl();
            GigeCaptureDevice.CaptureEndEvent += CaptureEndEvent;
            // A missing config file ends start-up with an exception, so the process never reaches
            // the communicator.
            if (!File.Exists(ConfigFilePath))
            {
                string logEeeorStr = "Configファイルが存在しません。";
                LogManager.Logger.Error(logEeeorStr);
                throw new Exception(logEeeorStr);
            }
            try
            {
                //ファイルからCamera情報格納
                CameraConfig config = JsonSerializer.Deserialize<CameraConfig>(ConfigFilePath);
                string ip = config.IpAddress;
                // False means no camera opened, which is turned into an exception and rethrown
                // below.
                if (!GigeCaptureDevice.CameraOpen(ip))
                {
                    //カメラパラメータ設定値に問題がある場合。
                    throw new Exception($"カメラオープンエラー。指定したIPアドレスのカメラ検出異常。IPアドレス：{ip}");
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("カメラ取得処理異常。", ex);
                throw;
            }
        }

        /// <summary>
        /// カメラ取り込み開始処理
        /// </summary>
        private static void RunCameraCapture()
        {

            // Stops any running capture first; right after opening, IsRun is false and this does
            // nothing.
            CameraStop();
            //カメラ取込開始
            try
            {
                CameraStart();

            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("取り込み開始エラー", ex);
                throw;
            }
        }

        /// <summary>
        /// Runs on the communicator's request and answers it by filling eventArgs with the latest
        /// stored frame or an error code.
        /// </summary>
        private static void OnCaptureRequested(object? sender, CaptureEventArgs eventArgs)
        {
            //画像取り込まれるまで待機する
            ///　１秒間待機中にコールバックでの上書きのためのロックを解除
            DateTime StartTime = DateTime.Now;
            object lockCaptureImage;
            // Polls about every millisecond, taking the lock only to check CaptureImage and
            // releasing it before sleeping, so CaptureEndEvent can store a frame meanwhile. It
            // stops after 1000 ms even without a frame.
            while (true)
            {
                lockCaptureImage = LockCaptureImage;
                var lockTaken = false;
                try
                {
                    Monitor.Enter(lockCaptureImage, ref lockTaken);
                    if (CaptureImage != null)
                    {
                        break;
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockCaptureImage);
                    }
                }
                Thread.Sleep(1);
                TimeSpan timeSpan = DateTime.Now - StartTime;
                if (timeSpan.TotalMilliseconds >= 1000)
                    break;
            }
            // A final check under the lock decides the result; if no frame arrived in time,
            // NoImageError is returned.
            lockCaptureImage = LockCaptureImage;
            var isLockCaptureImage = false;
            try
            {
                //撮像待ち状態で1秒経過しても画像データが取得できていない場合は取得失敗
                Monitor.Enter(lockCaptureImage, ref isLockCaptureImage);
                if (CaptureImage == null)
                {
                    eventArgs.ErrorCode = CaptureImageEventArgs.NoImageError;
                    return;
                }

                if (CaptureImage.ErrorCode == 0)
                {
                    //成功時
                    CaptureSuccessLog.OutputLogInterval($"撮像成功。幅：{CaptureImage.ImageWidth}, 高さ：{CaptureImage.ImageHeight}, チャンネル：{CaptureImage.ImageChannels}, 深度：{CaptureImage.ImageDepth}");
                    eventArgs.ImageWidth = (int)CaptureImage.ImageWidth;
                    eventArgs.ImageHeight = (int)CaptureImage.ImageHeight;
                    eventArgs.ImageChannels = CaptureImage.ImageChannels;
                    eventArgs.ImageBytes = CaptureImage.ImageBytes;
                    //カラー画像での高さが違うエラー対応
                    int imageDepth = CaptureImage.ImageDepth;
                    // Expected size is width × height × channels × depth; for example,
                    // 1920×1080×3×2 = 12,441,600 bytes. Data beyond that is cut off, and a shorter
                    // array makes Array.Copy throw.
                    int nIncSize = eventArgs.ImageWidth * eventArgs.ImageHeight * eventArgs.ImageChannels * imageDepth;
                    byte[] imageArray = new byte[nIncSize];
                    Array.Copy(eventArgs.ImageBytes, 0, imageArray, 0, nIncSize);
                    eventArgs.ImageBytes = imageArray;
                    eventArgs.ImageHeight = eventArgs.ImageHeight;
                }
                else
                {
                    //失敗時
                    LogManager.Logger.Error($"撮像異常。エラーコード：{CaptureErrorCode} 幅：{CaptureImage.ImageWidth}, 高さ：{CaptureImage.ImageHeight}, チャンネル：{CaptureImage.ImageChannels}, 深度：{CaptureImage.ImageDepth}", null);
                    // Camera-side failures all reach the caller as CaptureErrorCode.
                    eventArgs.ErrorCode = CaptureErrorCode;
                }

                // Cleared so the next request waits for a newer frame instead of reusing this one.
                CaptureImage = null;
            }
            finally
            {
                if (isLockCaptureImage)
                {
                    Monitor.Exit(lockCaptureImage);
                }
            }
        }

        private static void OnCaptureStopRequested(object? sender, CaptureStopEventArgs eventArgs)
        {
            CameraStop();
        }

        private static void OnTerminateRequested(object? sender, EventArgs eventArgs)
        {
            LogManager.Logger.Information("終了要求受信。");
            // Stops capture if running and closes the camera.
            DisposeCaptureDevice();
        }

        /// <summary>
        /// カメラデバイス解放。
        /// </summary>
        private static void DisposeCaptureDevice()
        {
            //動作中の場合、取込停止要求
            CameraStop();
            //カメラデバイス タスク終了。
            GigeCaptureDevice?.CameraClose();
        }

        /// <summary>
        /// Holds the FrameID of the last successfully converted frame.
        /// </summary>
        private static int nowcnt = 0;

        /// <summary>
        ///カメラデータ撮像処理
        /// </summary>
        /// <param name="frame">撮像情報</param>
        /// <returns>撮像画像情報</returns>
        private static CaptureImageEventArgs Capture(ImageEventArgs frame)
        {
            // The success branch below leaves ErrorCode at this object's default, which
            // OnCaptureRequested compares with 0.
            CaptureImageEventArgs captureImageEventArgs = new CaptureImageEventArgs();//戻り値

            if (frame != null)
            {
                if (frame.ErrorCode == 0)
                {
                    //画像情報格納
                    captureImageEventArgs.ImageWidth = (int)frame.Width;
                    captureImageEventArgs.ImageHeight = (int)frame.Height;
                    captureImageEventArgs.ImageChannels = frame.Channels;
                    captureImageEventArgs.ImageBytes = frame.Data;
                    captureImageEventArgs.ImageDepth = frame.Depth;
                    nowcnt = (int)frame.FrameID;
                }
                else
                {
                    //撮像失敗。エラー情報格納
                    captureImageEventArgs.ErrorCode = CaptureErrorCode;
                    LogManager.Logger.Error(frame.ErrorMsg, null, false);
                }
            }
            else
            {
                captureImageEventArgs.ErrorCode = CaptureErrorCode;
                LogManager.Logger.Error("撮像処理異常。", null);
            }

            return captureImageEventArgs;
        }


        /// <summary>
        /// カメラ撮像完了割り込み処理呼び出し処理
        /// </summary>
        /// <param name="sender">割り込み元</param>
        /// <param name="frame">イベント情報</param>
        private static void CaptureEndEvent(object? sender, ImageEventArgs frame)
        {
            CaptureEndEventLog.OutputLogInterval("撮像完了コールバック受信。");

            // Runs on the camera's callback thread; the lock keeps a request from reading a
            // half-written CaptureImage. Each frame replaces the stored one, so an unconsumed
            // older frame is lost.
            lock (LockCaptureImage)
            {
                CaptureImage = new CaptureImageEventArgs();
                CaptureImage = Capture(frame);
            }
        }

        /// <summary>
        /// カメラ起動処理
        /// </summary>
        private static void CameraStart()
        {
            // カメラ監視が開始したか
            if (GigeCaptureDevice?.IsRun == false)
            {
                //取込開始
                GigeCaptureDevice?.CaptureStart();
                // Reached only when a device exists and IsRun was false; with a null device,
                // ?.IsRun == false is false and nothing starts. CaptureStart throws on failure, so
                // this log means it succeeded.
                LogManager.Logger.Information("カメラ開始。");
            }
        }

        /// <summary>
        /// カメラ停止処理
        /// </summary>
        private static void CameraStop()
        {
            // カメラ監視が開始したか
            if (GigeCaptureDevice?.IsRun == true)
            {
                // 停止
                GigeCaptureDevice?.CaptureStop();
                // Reached only when a device exists and IsRun was true, so calling this while idle
                // does nothing.
                LogManager.Logger.Information("カメラ停止。");
            }
        }

    }
}
