/*
 * Runs as its own process beside a host, turning requests that
 * PluginLineCameraImageDeviceCommunicator raises as events into calls on an AvalCamControl line
 * camera. Main attaches the five handlers, then awaits StartAsync. An initialize request creates
 * and opens the camera once and applies the requested count, height and overlap. A capture request
 * empties the frame queue and starts grabbing. The camera's CaptureEndEvent adds each frame to
 * Frames, each image request takes one out, and failures go back through the ErrorCode of the
 * request's arguments.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Belsarel.VI.Core.Imaging.Plugin.AreaCamera.OmronSentech.Test.Host.Camera;
using Belsarel.VI.Core.Imaging.Plugin.LineCamera.Jai.Host.Camera;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera.Jai.Host
{
    internal class Program
    {
        private static readonly int OpenErrorCode = -1;          //カメラオープンエラー値
        private static readonly int PrmErrorCode = -2;           //パラメタ設定エラー値
        private static readonly int CaptureErrorCode = -3;       //撮像エラー値

        // The communicator asks for the next image again at once, so an empty wait ends with
        // NoImageError after this time.
        private const int CaptureWaitMs = 500;

        /// <summary>
        /// Null until the first initialize request, so the ?. calls below do nothing before it, and
        /// image requests just time out on the empty queue.
        /// </summary>
        private static AvalCamControl CaptureDevice;

        private static readonly BlockingCollection<ImageEventArgs> Frames = new BlockingCollection<ImageEventArgs>();

        /// <summary>
        /// ホストからの引数：共有メモリ名、アプリデータのディレクトリ、ホストのプロセスID
        /// </summary>
        private static async Task Main(string[] args)
        {
            // Only the shared memory name is required: with no arguments this line throws before
            // any communicator exists.
            string name = args[0];
            string appDataDirectory = args.Length > 1 ? args[1] : null;
            string parentProcessId = args.Length > 2 ? args[2] : null;

            // Disposed when Main returns, after StartAsync completes; the handlers are attached
            // first so that no request is raised without one.
            using var communicator = new PluginLineCameraImageDeviceCommunicator(name, appDataDirectory, parentProcessId);
            communicator.InitializeRequested += OnInitializeRequested;
            communicator.CaptureRequested += OnCaptureRequested;
            communicator.CaptureImageRequested += OnCaptureImageRequested;
            communicator.CaptureStopRequested += OnCaptureStopRequested;
            communicator.TerminateRequested += OnTerminateRequested;
            await communicator.StartAsync();
        }

        private static void OnInitializeRequested(object sender, InitializeEventArgs eventArgs)
        {
            LogManager.Logger.Information("初期化処理開始。");
            try
            {
                // The CaptureEndEvent handler is attached only when the device is created, so a
                // second initialize request does not add another handler that would queue every
                // frame twice.
                if (CaptureDevice == null)
                {
                    CaptureDevice = new AvalCamControl();
                    CaptureDevice.CaptureEndEvent += (s, frame) => Frames.Add(frame);
                }
                // CameraOpen runs only when the camera is not open yet; on a repeated initialize
                // only the configuration below is applied again.
                if (!CaptureDevice.IsOpen && !CaptureDevice.CameraOpen())
                {
                    LogManager.Logger.Error("カメラオープンエラー。");
                    eventArgs.ErrorCode = OpenErrorCode;
                    return;
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("カメラオープンエラー。", ex);
                eventArgs.ErrorCode = OpenErrorCode;
                return;
            }

            // A separate try keeps a configuration failure apart from an open failure: it gives
            // PrmErrorCode and leaves the camera open.
            try
            {
                CaptureDevice.CameraConfig(new LineCameraCaptureConfig(eventArgs.CaptureCount, eventArgs.ImageHeight, eventArgs.OverlapImageHeight));
                LogManager.Logger.Information($"初期化処理完了。幅：{CaptureDevice.Width} 高さ：{CaptureDevice.Height} オーバーラップ：{CaptureDevice.Overlap}");
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("カメラパラメータ設定エラー。", ex);
                eventArgs.ErrorCode = PrmErrorCode;
            }
        }

        private static void OnCaptureRequested(object sender, CaptureEventArgs eventArgs)
        {
            try
            {
                // Images left from an earlier grab are dropped, so only this grab's images are handed on.
                while (Frames.TryTake(out _)) { }
                CaptureDevice?.CaptureStart();
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("取り込み開始エラー", ex);
                eventArgs.ErrorCode = CaptureErrorCode;
            }
        }

        private static void OnCaptureImageRequested(object sender, CaptureImageEventArgs eventArgs)
        {
            // Blocks at most CaptureWaitMs (500 ms) for a frame; on timeout the image fields stay
            // unset.
            if (!Frames.TryTake(out var frame, CaptureWaitMs))
            {
                eventArgs.ErrorCode = CaptureImageEventArgs.NoImageError;
                return;
            }
            // A failed frame is still taken from the queue, so the next request moves on to the
            // following frame.
            if (frame.ErrorCode != 0)
            {
                LogManager.Logger.Error($"撮像異常。エラーコード：{CaptureErrorCode} {frame.ErrorMsg}");
                eventArgs.ErrorCode = CaptureErrorCode;
                return;
            }
            eventArgs.ImageWidth = frame.Width;
            eventArgs.ImageHeight = frame.Height;
            eventArgs.ImageChannels = frame.Channels;
            eventArgs.ImageDepth = frame.Depth;
            eventArgs.ImageBytes = frame.Data;
        }

        private static void OnCaptureStopRequested(object sender, CaptureStopEventArgs eventArgs)
        {
            CaptureDevice?.CaptureStop();
        }

        private static void OnTerminateRequested(object sender, TerminateEventArgs eventArgs)
        {
            LogManager.Logger.Information("終了要求受信。");
            CaptureDevice?.CaptureStop();
            CaptureDevice?.CameraClose();
        }
    }
}
