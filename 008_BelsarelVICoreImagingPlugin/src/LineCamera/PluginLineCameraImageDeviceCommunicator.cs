/*
 * Acts as the plugin-side end of a request and response channel with a host process. Requests
 * arrive as integer codes in named shared memory, and results, error codes and captured images are
 * written back to it, with named semaphores marking each handoff. StartAsync runs MainLoop on a
 * worker, which waits on the request semaphore, reads the code, raises the matching delegate so a
 * camera handler can act, writes the error code and response, and releases the response semaphore.
 * Continuous capture splits into a producer that pulls frames into a concurrent queue and a
 * consumer that writes them into rotating shared-memory slots, one per host signal. StopAsync
 * cancels and awaits that pair before another continuous run starts or a finish request is
 * answered.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Belsarel.VI.Core.Imaging.Plugin.LineCamera.Config.CaptureMode;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Logging.NLog;

namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera
{
    /// <summary>
    /// Owns the opened shared memory and the four opened semaphore handles, which Dispose releases.
    /// </summary>
    public class PluginLineCameraImageDeviceCommunicator : IDisposable
    {
        #region Events
        private EventHandler<InitializeEventArgs> _initializeRequested;

        /// <summary>
        /// Exposed as a settable delegate property rather than an event, so assigning replaces any
        /// earlier handler. It is raised on the request loop after the capture-mode config has been
        /// read, and the handler reports its result through ErrorCode.
        /// </summary>
        public EventHandler<InitializeEventArgs> InitializeRequested
        {
            get => _initializeRequested;
            set => _initializeRequested = value;
        }

        private EventHandler<TerminateEventArgs> _terminateRequested;

        /// <summary>
        /// No error code is written back for this request, only the response id.
        /// </summary>
        public EventHandler<TerminateEventArgs> TerminateRequested
        {
            get => _terminateRequested;
            set => _terminateRequested = value;
        }

        private EventHandler<CaptureEventArgs> _captureRequested;

        /// <summary>
        /// Raised before a single capture, and once at the start of each continuous run before the
        /// producer starts.
        /// </summary>
        public EventHandler<CaptureEventArgs> CaptureRequested
        {
            get => _captureRequested;
            set => _captureRequested = value;
        }

        private EventHandler<CaptureImageEventArgs> _captureImageRequested;

        /// <summary>
        /// Raised once per frame wanted. For a single capture it comes from the request loop, and
        /// during continuous capture it is raised repeatedly from the producer thread, so a handler
        /// may run on either. An ErrorCode of 1 marks a frame with no data, which is neither queued
        /// nor saved.
        /// </summary>
        public EventHandler<CaptureImageEventArgs> CaptureImageRequested
        {
            get => _captureImageRequested;
            set => _captureImageRequested = value;
        }

        private EventHandler<CaptureStopEventArgs> _captureStopRequested;

        /// <summary>
        /// Raised after a single capture whose ErrorCode is 0, and on a finish request after the
        /// continuous run is stopped and the queue emptied.
        /// </summary>
        public EventHandler<CaptureStopEventArgs> CaptureStopRequested
        {
            get => _captureStopRequested;
            set => _captureStopRequested = value;
        }
        #endregion

        private const string ConfigFileName = "Config";
        /// <summary>
        /// Passed to SharedMemoryManager.Open as its wait limit when the caller gives no timeout.
        /// </summary>
        private const int DefaultTimeout = 10000;

        /// <summary>
        /// The running RunAsync pair for continuous capture, or null when none is running;
        /// StopAsync uses null as its guard.
        /// </summary>
        private Task _captureImageTask;
        /// <summary>
        /// Cancels only the current continuous run. A new one is made per ContinuousCapture request
        /// and disposed by StopAsync.
        /// </summary>
        private CancellationTokenSource _imageBufferCancellationTokenSource;
        /// <summary>
        /// Cancels the request loop; it is replaced by a StartAsync call that actually starts.
        /// </summary>
        private CancellationTokenSource _mainTaskCancellationTokenSource;

        /// <summary>
        /// Set by the first StartAsync. Nothing in this class clears it, so later calls return at
        /// once.
        /// </summary>
        private bool _isMainTaskStarted;

        private readonly SharedMemoryManager _commu;
        /// <summary>
        /// Hands frames from the producer task to the consumer task. The finish request empties it,
        /// so frames left from one run are not sent in the next.
        /// </summary>
        private readonly ConcurrentQueue<CaptureImageEventArgs> _imageQueue = new ConcurrentQueue<CaptureImageEventArgs>();
        /// <summary>
        /// Set by each initialize request. It is null when the mode read is None or unknown, and
        /// the producer treats null as unbounded capture.
        /// </summary>
        private IPluginLineCaptureModeConfig _captureModeConfig;

        /// <summary>
        /// Signalled by the host when a request code is ready; MainLoop blocks on it once per
        /// request.
        /// </summary>
        private readonly Semaphore _requestIdSemaphore;
        /// <summary>
        /// Released once per MainLoop pass whatever the outcome, so the host can go on to read the
        /// response and error code.
        /// </summary>
        private readonly Semaphore _responseIdSemaphore;
        /// <summary>
        /// Opened under ReadSemaphoreName. The consumer releases it after each frame is written to
        /// shared memory.
        /// </summary>
        private readonly Semaphore _errorCodeSemaphore;
        /// <summary>
        /// Opened under WriteSemaphoreName. The consumer waits on it before writing each frame, and
        /// StopAsync releases it once to wake a waiting consumer.
        /// </summary>
        private readonly Semaphore _imageQueueSemaphore;

        private bool _isDisposed;

        /// <summary>
        /// Logging, and the unhandled-exception hook with it, are set up only when appDataDirectory
        /// names an existing folder. The shared memory and all four semaphores must open, or the
        /// constructor logs the error and rethrows.
        /// </summary>
        public PluginLineCameraImageDeviceCommunicator(string name, string appDataDirectory, string parentProcessIdStr, int timeout = DefaultTimeout)
        {
            if (!string.IsNullOrEmpty(appDataDirectory) && Directory.Exists(appDataDirectory))
            {
                LogManager.Logger = new NLogLogger(Path.Combine(appDataDirectory, "Log"), appDataDirectory, true, true);
                AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                {
                    LogManager.Logger.Error("未処理のハンドラー", e?.ExceptionObject as Exception);
                };
            }

            ParentProcess.Monitor(parentProcessIdStr);

            _commu = new SharedMemoryManager();

            try
            {
                _commu.Open(name, timeout);

                // The names must match semaphores already created by the host. OpenExisting throws
                // if one is missing; the error is logged and the communicator is not made.
                _requestIdSemaphore = Semaphore.OpenExisting(name + PluginLineCameraManager.RequestSemaphoreName);
                _responseIdSemaphore = Semaphore.OpenExisting(name + PluginLineCameraManager.ResponseSemaphoreName);
                _errorCodeSemaphore = Semaphore.OpenExisting(name + PluginLineCameraManager.ReadSemaphoreName);
                _imageQueueSemaphore = Semaphore.OpenExisting(name + PluginLineCameraManager.WriteSemaphoreName);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("共有メモリオブジェクトの初期化エラー", e);
                throw;
            }
        }

        /// <summary>
        /// Runs MainLoop on a thread-pool worker and completes only when that loop ends, which
        /// happens only when its token is cancelled. A caller that awaits this stays suspended for
        /// the life of the loop.
        /// </summary>
        public async Task StartAsync()
        {
            if (!_isMainTaskStarted)
            {
                LogManager.Logger.Information("メインタスクのキャンセルをリセット");

                _isMainTaskStarted = true;

                // Any token source left from before is cancelled and disposed before a new one is
                // made, so the started loop has a token of its own.
                _mainTaskCancellationTokenSource?.Cancel();
                _mainTaskCancellationTokenSource?.Dispose();
                _mainTaskCancellationTokenSource = new CancellationTokenSource();

                var token = _mainTaskCancellationTokenSource.Token;

                await Task.Run(() => MainLoop(token), token);
            }
        }

        /// <summary>
        /// Does nothing when no continuous run is active.
        /// </summary>
        private async Task StopAsync()
        {
            if (_captureImageTask != null)
            {
                LogManager.Logger.Information("キャプチャ画像の作成処理のキャンセル");

                _imageBufferCancellationTokenSource?.Cancel();
                // Cancellation alone cannot wake a consumer blocked in WaitOne, so one release is
                // added; the consumer then sees the token at its second check and exits without
                // writing. A failing release, such as a SemaphoreFullException when the count is
                // already at its maximum, is ignored.
                try
                {
                    _imageQueueSemaphore?.Release();
                }
                catch
                {
                    // 特に対応しない
                }

                // The tasks must finish before their token source is disposed and replaced;
                // otherwise a running loop could observe a disposed token. A run that failed is
                // logged here and still cleared, so the next run can start.
                try
                {
                    await _captureImageTask;
                }
                catch (Exception e)
                {
                    LogManager.Logger.Error("キャプチャ画像の作成処理の異常終了", e);
                }

                _captureImageTask = null;
                _imageBufferCancellationTokenSource?.Dispose();
                _imageBufferCancellationTokenSource = null;

                LogManager.Logger.Information("キャプチャ画像の作成処理のキャンセル完了");
            }
        }

        /// <summary>
        /// Starts the producer and consumer on the same token and completes when both have ended.
        /// If either faults, the fault surfaces when StopAsync awaits this task.
        /// </summary>
        private async Task RunAsync(CancellationToken externalCancellationToken)
        {
            LogManager.Logger.Information("メインタスク開始");

            var captureImage = CaptureImage(externalCancellationToken);
            var captureImageLoop = CaptureImageLoop(externalCancellationToken);

            await Task.WhenAll(new List<Task>() { captureImage, captureImageLoop });

            LogManager.Logger.Information("メインタスク終了");
        }

        /// <summary>
        /// Handles one request per pass. Only OperationCanceledException ends the loop; any other
        /// exception is logged and the loop waits for the next request. The finally block releases
        /// the response semaphore on every pass, including the cancelling one and passes that
        /// threw.
        /// </summary>
        private async Task MainLoop(CancellationToken externalCancellationToken)
        {
            while (true)
            {
                try
                {
                    // Checked only before waiting, so a cancel issued while blocked in WaitOne
                    // takes effect only after the next request arrives.
                    externalCancellationToken.ThrowIfCancellationRequested();

                    _requestIdSemaphore?.WaitOne();

                    var requestId = GetRequestId();

                    // A code not listed here writes nothing back, but the host still gets the
                    // response-semaphore release from the finally block.
                    switch (requestId)
                    {
                        case RequestId.None:
                            // None counts as a protocol error: the general catch logs the throw,
                            // and no response id is written.
                            throw new InvalidOperationException();
                        case RequestId.InitializeCamera:
                            LogManager.Logger.Information("カメラ初期化要求受理");

                            // Stored for later continuous runs, where a finite mode sets the
                            // producer's frame limit.
                            _captureModeConfig = GetCameraInitializeConfig();

                            var initializeEventArgs = new InitializeEventArgs(_captureModeConfig);
                            InitializeRequested?.Invoke(this, initializeEventArgs);

                            // The error code is written before the response id, and both before
                            // the finally block releases the response semaphore, so the host finds
                            // them in place.
                            SetErrorCode(initializeEventArgs.ErrorCode);
                            SetResponseId(ResponseId.InitializeCamera);

                            LogManager.Logger.Information("カメラ初期化完了");

                            break;
                        case RequestId.TerminateCamera:
                            LogManager.Logger.Information("カメラ終了要求受理");

                            var terminateEventArgs = new TerminateEventArgs();
                            TerminateRequested?.Invoke(this, terminateEventArgs);
                            SetResponseId(ResponseId.TerminateCamera);

                            LogManager.Logger.Information("カメラ終了完了");

                            break;
                        case RequestId.Capture:
                            CaptureRequested?.Invoke(this, new CaptureEventArgs());

                            var captureImageEventArgs = new CaptureImageEventArgs();
                            CaptureImageRequested?.Invoke(this, captureImageEventArgs);
                            SetErrorCode(captureImageEventArgs.ErrorCode);

                            // Only slot 0 is used here. A frame with ErrorCode 1 is skipped inside
                            // SaveCaptureImage, and a bad size or channel count throws, in which
                            // case no response id is written for the request.
                            SaveCaptureImage(0, captureImageEventArgs);

                            SetResponseId(ResponseId.Capture);

                            if(captureImageEventArgs.ErrorCode == 0)
                            {
                                CaptureStopRequested?.Invoke(this, new CaptureStopEventArgs());
                            }

                            break;
                        case RequestId.ContinuousCapture:
                            // Any earlier continuous run is stopped and awaited first, so at most
                            // one producer and consumer pair exists at a time.
                            await StopAsync();

                            CaptureRequested?.Invoke(this, new CaptureEventArgs());

                            _imageBufferCancellationTokenSource = new CancellationTokenSource();
                            // RunAsync is not awaited, so the loop goes back to wait for requests
                            // while frames flow. No response id is written here; per-frame
                            // responses come from the consumer.
                            _captureImageTask = RunAsync(_imageBufferCancellationTokenSource.Token);

                            break;
                        case RequestId.FinishContinuousCapture:
                            LogManager.Logger.Information("連続計測完了要求受理");

                            // Once StopAsync returns, the producer and consumer have ended, so
                            // draining cannot race with them. Frames captured but not yet handed
                            // to the host are dropped.
                            await StopAsync();

                            if (_imageQueue.Any())
                            {
                                while (_imageQueue.TryDequeue(out CaptureImageEventArgs e)) ;
                            }

                            var captureStopEventArgs = new CaptureStopEventArgs();
                            CaptureStopRequested?.Invoke(this, captureStopEventArgs);
                            SetErrorCode(captureStopEventArgs.ErrorCode);

                            SetResponseId(ResponseId.FinishContinuousCapture);

                            LogManager.Logger.Information("連続計測完了処理完了");

                            break;
                    }
                }
                catch(OperationCanceledException)
                {
                    LogManager.Logger.Information("メインタスクキャンセル");

                    break;
                }
                catch (Exception e)
                {
                    LogManager.Logger.Error("メインタスクの例外発生", e);
                }
                finally
                {
                    _responseIdSemaphore?.Release();
                }

                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Queues frames from CaptureImageRequested until cancelled or, for a finite mode with a
        /// positive CaptureCount, until that many frames have been queued. Frames with ErrorCode 1
        /// are neither queued nor counted, and each pass raises the event again with no delay of
        /// its own. Example: with CaptureCount 3 and results 0, 1, 0, 0, three frames are queued
        /// after four passes, and this task ends while the consumer keeps running.
        /// </summary>
        private async Task CaptureImage(CancellationToken imageTaskExternalCancellationToken)
        {
            LogManager.Logger.Information("ImageTaskタスク開始");

            // If the token is already cancelled when Task.Run is called, the lambda never runs and
            // the await throws. That exception escapes the inner catch and is logged by StopAsync.
            await Task.Run(() =>
            {
                try
                {
                    var maxFrameCount = 0;
                    // Any other mode, or no config, leaves 0, which means no limit. A CaptureCount
                    // of 0 or less also means no limit.
                    if (_captureModeConfig is PluginLineFiniteCaptureModeConfig finiteCaptureModeConfig)
                    {
                        maxFrameCount = finiteCaptureModeConfig.CaptureCount;
                    }

                    var n = 0;

                    while (true)
                    {
                        imageTaskExternalCancellationToken.ThrowIfCancellationRequested();

                        var captureImageEventArgs = new CaptureImageEventArgs();
                        CaptureImageRequested?.Invoke(this, captureImageEventArgs);

                        if (captureImageEventArgs.ErrorCode != 1)
                        {
                            _imageQueue.Enqueue(captureImageEventArgs);

                            if (maxFrameCount > 0)
                            {
                                ++n;

                                if (n >= maxFrameCount)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    LogManager.Logger.Information("ImageTaskキャンセル");
                }
            }, imageTaskExternalCancellationToken);

            LogManager.Logger.Information("ImageTaskタスク終了");
        }

        /// <summary>
        /// Polls the queue without waiting when it is empty. For each frame it writes the error
        /// code, waits for the image-queue signal, checks for cancellation again, stores the frame,
        /// writes the ContinuousCapture response and releases the error-code semaphore. Slots
        /// rotate 0, 1, 2, 0, so the fourth frame is written over slot 0. A save that throws is not
        /// caught here and ends this task.
        /// </summary>
        private async Task CaptureImageLoop(CancellationToken imageTaskExternalCancellationToken)
        {
            LogManager.Logger.Information("ImageLoopタスク開始");

            await Task.Run(() =>
            {
                var i = 0;

                try
                {
                    while (true)
                    {
                        imageTaskExternalCancellationToken.ThrowIfCancellationRequested();

                        if (_imageQueue.TryDequeue(out CaptureImageEventArgs captureImageEventArgs))
                        {
                            var errorCode = captureImageEventArgs.ErrorCode;

                            // Written before the wait, so it is already in place even for a frame
                            // that cancellation then drops.
                            SetErrorCode(errorCode);

                            _imageQueueSemaphore.WaitOne();

                            // Catches the wake-up from StopAsync's release, so a cancelled run
                            // writes no further frame.
                            imageTaskExternalCancellationToken.ThrowIfCancellationRequested();

                            SaveCaptureImage(i, captureImageEventArgs);

                            i = (i + 1) % 3;

                            SetResponseId(ResponseId.ContinuousCapture);

                            try
                            {
                                // An exception from Release is discarded so that the next frame is
                                // still processed.
                                _errorCodeSemaphore?.Release();
                            }
                            catch (Exception) { }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    LogManager.Logger.Information("ImageTaskキャンセル");
                }
            }, imageTaskExternalCancellationToken);

            LogManager.Logger.Information("ImageLoopタスク終了");
        }

        /// <summary>
        /// ErrorCode 1 means the capture buffer had no data, so nothing is written and nothing is
        /// thrown. Otherwise width and height must be positive and channels 1 or 3, or it logs and
        /// throws. The image bytes go into the slot first, then a four-int header of width, height,
        /// channels and depth; a 640 by 480 three-channel frame of depth 8 gives 640, 480, 3, 8.
        /// Depth and the byte count are passed on as given.
        /// </summary>
        private void SaveCaptureImage(int imageIndex, CaptureImageEventArgs captureImageEventArgs)
        {
            if (captureImageEventArgs.ErrorCode == 1)
            {
                LogManager.Logger.Debug("撮像データバッファのデータなし");

                return;
            }

            var width = captureImageEventArgs.ImageWidth;
            var height = captureImageEventArgs.ImageHeight;
            var channels = captureImageEventArgs.ImageChannels;
            var depth = captureImageEventArgs.ImageDepth;
            var imageBytes = captureImageEventArgs.ImageBytes;

            if (width <= 0 || height <= 0)
            {
                LogManager.Logger.Error("撮影画像のサイズが不正。", null);

                throw new Exception("撮影画像のサイズが不正。");
            }

            switch (channels)
            {
                case 1:
                case 3:

                    try
                    {
                        _commu.ImageByteMemories[imageIndex].Write(imageBytes, imageBytes.Length);

                        var properties = new[] { width, height, channels, depth };
                        _commu.ImagePropertyMemories[imageIndex].Write(properties, properties.Length);
                    }
                    catch (Exception e)
                    {
                        LogManager.Logger.Error("撮影画像の共有メモリへの保存に失敗", e);

                        throw;
                    }

                    break;
                default:

                    LogManager.Logger.Error("撮影画像のチャネル数が不正", null);

                    throw new Exception("撮影画像のチャネル数が不正");
            }
        }

        /// <summary>
        /// Reads ten ints from the request area but uses only the first as the request code. The
        /// cast accepts any value, even one outside RequestId.
        /// </summary>
        private RequestId GetRequestId()
        {
            var requestId = new int[10];

            _commu.RequestIdMemory.Read(requestId, requestId.Length);

            return (RequestId)requestId[0];
        }

        /// <summary>
        /// Of the ints read, index 0 is the capture mode, 1 the camera IP address packed as an int,
        /// 2 the capture count (finite mode only), 3 the line width and 4 the repeat time (infinity
        /// and finite modes). None or an unknown mode returns null.
        /// </summary>
        private IPluginLineCaptureModeConfig GetCameraInitializeConfig()
        {
            var captureConfigs = new int[6];

            _commu.CameraCaptureConfigMemory.Read(captureConfigs, captureConfigs.Length);

            var captureMode = (PluginCaptureMode)captureConfigs[0];

            IPluginLineCaptureModeConfig result = null;

            switch(captureMode)
            {
                case PluginCaptureMode.None:
                    break;
                case PluginCaptureMode.LineCameraArea:

                    var ipAddress = IpAddressConverter.ToString(captureConfigs[1]);
                    var lineWidth = captureConfigs[3];

                    result = new PluginLineCaptureAreaModeConfig(ipAddress, lineWidth);

                    break;
                case PluginCaptureMode.LineCameraInfinity:

                    ipAddress = IpAddressConverter.ToString(captureConfigs[1]);
                    lineWidth = captureConfigs[3];
                    var repeatTime = captureConfigs[4];

                    result = new PluginLineInfinityCaptureModeConfig(ipAddress, lineWidth, repeatTime);

                    break;
                case PluginCaptureMode.LineCameraFinite:

                    ipAddress = IpAddressConverter.ToString(captureConfigs[1]);
                    lineWidth = captureConfigs[3];
                    repeatTime = captureConfigs[4];
                    var captureCount = captureConfigs[2];

                    result = new PluginLineFiniteCaptureModeConfig(ipAddress, lineWidth, repeatTime, captureCount);

                    break;
            }

            return result;
        }

        /// <summary>
        /// Writes one int to the response area; callers write it before the semaphore release that
        /// signals the host.
        /// </summary>
        private void SetResponseId(ResponseId responseId)
        {
            var response = new[] { (int)responseId };

            _commu.ResponseIdMemory.Write(response, response.Length);
        }

        /// <summary>
        /// Codes other than 0 and 1 are logged as a warning but still written, so the host sees the
        /// handler's value unchanged.
        /// </summary>
        private void SetErrorCode(int errorCode)
        {
            if (errorCode != 0 && errorCode != 1)
            {
                LogManager.Logger.Error("[警告]エラーコード設定値" + errorCode, null);
            }

            var errorArray = new[] { errorCode };

            _commu.ErrorCodeMemory.Write(errorArray, errorArray.Length);
        }

        #region IDisposable Support

        /// <summary>
        /// Only the disposing path releases anything: the shared memory and the four semaphore
        /// handles, once. Later calls return at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            if (disposing)
            {
                _commu?.Dispose();

                _requestIdSemaphore?.Dispose();
                _responseIdSemaphore?.Dispose();
                _errorCodeSemaphore?.Dispose();
                _imageQueueSemaphore?.Dispose();
            }

            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
