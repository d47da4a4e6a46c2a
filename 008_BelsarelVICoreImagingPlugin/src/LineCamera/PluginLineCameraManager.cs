/*
 * Drives an external line-camera capture program: it launches the program, exchanges commands and
 * data with it through named shared memory and named semaphores, and turns the frames it produces
 * into images. Every command goes through RequestMethod, which writes a request id, signals the
 * request semaphore and waits for the response semaphore. In continuous modes a background reader
 * walks three image slots in turn, with the read and write semaphores as the slot handshake, and
 * queues frames that Capture hands out one per call. Calls follow the order construct,
 * StartCapturing, Capture, FinishContinuousCapture or StopCapturing, then Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Imaging.Plugin.LineCamera.Config.CaptureMode;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera
{
    /// <summary>
    /// 3レーンカメラを管理するクラス。
    /// このクラスをユーザーコードで直接使用する必要はありません。
    /// </summary>
    public class PluginLineCameraManager : IPluginCameraManager, IDisposable
    {
        /// <summary>
        /// リクエストパラメータの長さを表します。
        /// </summary>
        public const int RequestLength = 10;

        /// <summary>
        /// リクエストパラメータのインデックスを表します。
        /// </summary>
        public const int RequestIndex = 0;

        /// <summary>
        /// レスポンスパラメータの長さを表します。
        /// </summary>
        public const int ResponseLength = 1;

        /// <summary>
        /// レスポンスパラメータのインデックスを表します。
        /// </summary>
        public const int ResponseIndex = 0;

        /// <summary>
        /// エラーコードの長さを表します。
        /// </summary>
        public const int ErrorCodeLength = 1;

        /// <summary>
        /// エラーコードのインデックスを表します。
        /// </summary>
        public const int ErrorCodeIndex = 0;

        /// <summary>
        /// エラーコードのエラーなしのコードを表します。
        /// </summary>
        public const int NoError = 0;

        /// <summary>
        /// エラーコードのエラーの種類が画像なしエラーであることを表します。
        /// </summary>
        public const int NoImageError = 1;

        /// <summary>
        /// 画像の共有メモリのパラメータの長さを表します。
        /// </summary>
        public const int ImagePropertyLength = 4;

        /// <summary>
        /// 幅の共有メモリのインデックスを表します。
        /// </summary>
        public const int WidthIndex = 0;

        /// <summary>
        /// 高さの共有メモリのインデックスを表します。
        /// </summary>
        public const int HeightIndex = 1;

        /// <summary>
        /// チャネル数の共有メモリのインデックスを表します。
        /// </summary>
        public const int ChannelsIndex = 2;

        /// <summary>
        /// ビットの深さの共有メモリのインデックスを表します。
        /// </summary>
        public const int DepthIndex = 3;

        /// <summary>
        /// カメラのキャプチャパラメータの長さを表します。
        /// </summary>
        public const int CameraCaptureConfigLength = 6;

        /// <summary>
        /// 撮像モードかどうかの共有メモリのインデックスを表します。
        /// </summary>
        public const int IsCaptureModeConfigIndex = 0;

        /// <summary>
        /// IPアドレスの共有メモリのインデックスを表します。
        /// </summary>
        public const int IpAddressConfigIndex = 1;

        /// <summary>
        /// 撮像回数の共有メモリのインデックスを表します。
        /// </summary>
        public const int CaptureCountConfigIndex = 2;

        /// <summary>
        /// 画像高さカウントの共有メモリのインデックスを表します。
        /// </summary>
        public const int ImageHeightConfigIndex = 3;

        /// <summary>
        /// オーバーラップ画像高さカウントの共有メモリのインデックスを表します。
        /// </summary>
        public const int OverlapImageHeightConfigIndex = 4;

        /// <summary>
        /// タイムアウトまでの時間を表します。
        /// </summary>
        public const int TimeOut = 60000;

        /// <summary>
        /// キャプチャのタイムアウトまでの時間を表します。
        /// </summary>
        public const int CaptureTimeOut = 1000;

        /// <summary>
        /// リクエスト側のセマフォの名前を表します。
        /// </summary>
        public const string RequestSemaphoreName = "RequestHandShakeSemaphore";

        /// <summary>
        /// レスポンス側のセマフォの名前を表します。
        /// </summary>
        public const string ResponseSemaphoreName = "ResponseHandShakeSemaphore";

        /// <summary>
        /// 読み取り可能を表すセマフォの名前を表します。
        /// </summary>
        public const string ReadSemaphoreName = "ReadHandShakeSemaphore";

        /// <summary>
        /// 書き込み可能を表すセマフォの名前を表します。
        /// </summary>
        public const string WriteSemaphoreName = "WriteHandShakeSemaphore";

        /// <summary>
        /// 単発撮像のリクエスト数を表します。
        /// </summary>
        public const int OneShotCount = 1;

        /// <summary>
        /// リクエスト側のセマフォを表します。
        /// </summary>
        private readonly Semaphore _requestSemaphore;

        /// <summary>
        /// レスポンス側のセマフォを表します。
        /// </summary>
        private readonly Semaphore _responseSemaphore;

        /// <summary>
        /// 読み込み可能を表すセマフォを表します。
        /// </summary>
        private readonly Semaphore _readSemaphore;

        /// <summary>
        /// Starts at 3, one count per image slot. The reader gives a slot back with Release after
        /// reading it, and FinishContinuousCapture refills it to 3.
        /// </summary>
        private readonly Semaphore _writeSemaphore;

        /// <summary>
        /// 共有メモリのマネージャのインスタンスを表します。
        /// </summary>
        private SharedMemoryManager _sharedMemoryManager;

        /// <summary>
        /// プラグインのプロセスを表します。
        /// </summary>
        private Process _process;

        /// <summary>
        /// カメラの設定を書き込むディレクトリを表します。
        /// </summary>
        private readonly string _appDataDirectory;

        /// <summary>
        /// 画像処理を行うタスクを表します。
        /// </summary>
        private Task _readImageTask;

        /// <summary>
        /// 画像取得の非同期タスクがキャンセルされたかどうかを表すトークンを表します。
        /// </summary>
        private CancellationTokenSource _readImageTaskCancellationTokenSource;

        /// <summary>
        /// スレッドセーフな排他制御のためのオブジェクトを表します。
        /// </summary>
        private readonly object _lockObject = new object();

        /// <summary>
        /// Holds frames read by the background reader until Capture dequeues them in arrival order.
        /// Frames still queued are disposed whenever the buffer is drained.
        /// </summary>
        private readonly ConcurrentQueue<IImage> _captureHistoryBuffer = new ConcurrentQueue<IImage>();

        /// <summary>
        /// キャプチャ設定を表します。
        /// </summary>
        private readonly IPluginLineCaptureModeConfig _captureModeConfig;

        /// <summary>
        /// 現在の画像取得回数を表します。
        /// </summary>
        private int _currentCaptureCount;

        /// <summary>
        /// プラグインの設定を表します。
        /// </summary>
        private readonly PluginImagingDeviceConfig _config;

        /// <summary>
        /// キャプチャを開始するメソッドのリクエストを行います。
        /// </summary>
        public void StartCapturing()
        {
            // The program must be running before the initialize request, since RequestMethod
            // blocks up to 60 seconds for its answer. The active flag is set only after both steps
            // succeed.
            try
            {
                #region キャプチャを開始するメソッドのリクエストを行います。

                // 撮像を開始します。
                StartProcessCapture();

                // 初期化メソッドのリクエストを行います。
                RequestInitializeCamera();

                _isCameraActive = true;

                #endregion
            }
            catch (Exception ex)
            {
                // On failure the launched program is killed so a retry starts fresh, and the flag
                // stays false so StopCapturing will skip the terminate request.
                LogManager.Logger.Error(@"キャプチャ開始に失敗しました。", ex, false);
                // 失敗時はリソースを解放
                CloseCapture();
                throw;
            }
        }

        /// <summary>
        /// Set only by a successful StartCapturing and cleared by StopCapturing. It keeps
        /// StopCapturing, and therefore Dispose, from sending terminate requests to a program that
        /// was never initialized.
        /// </summary>
        private bool _isCameraActive = false;

        /// <summary>
        /// キャプチャを終了するメソッドのリクエストを行います。
        /// </summary>
        public void StopCapturing()
        {
            // カメラがアクティブでない場合はスキップ
            if (!_isCameraActive)
            {
                return;
            }

            // Terminate first ends any continuous reader and then sends TerminateCamera.
            try
            {
                #region キャプチャを終了するメソッドのリクエストを行います。

                // ビジョン終了の呼び出し
                RequestTerminateMethod();

                #endregion
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(@"キャプチャ終了に失敗しました。", ex, false);
                throw;
            }
            finally
            {
                // Runs even when the terminate request throws, so the program is killed, the flag
                // is cleared, and a later StartCapturing launches a fresh program.
                CloseCapture();
                _isCameraActive = false;
            }
        }

        /// <summary>
        /// 画像を取得します。
        /// </summary>
        public IImage Capture()
        {
            try
            {
                #region 画像を取得します。

                // Only an infinity config, or a finite config whose count is not 1, takes the
                // continuous path. Any other config type, including a finite count of 1, sends one
                // Capture request per call.
                var isLineInfiniteCaptureMode = this._captureModeConfig is PluginLineInfinityCaptureModeConfig;
                var isLineFiniteCaptureMode = this._captureModeConfig is PluginLineFiniteCaptureModeConfig finiteCaptureModeConfig &&
                                              finiteCaptureModeConfig.CaptureCount != OneShotCount;
                if (!isLineInfiniteCaptureMode && !isLineFiniteCaptureMode)
                {
                    return ReadImageMethod();
                }
                else
                {
                    CancellationToken token;

                    // The first continuous call starts the reader after cancelling and disposing
                    // any leftover token source. StartReadContinuousImageTask sends its
                    // ContinuousCapture request synchronously before its first await, so the
                    // program has been told to stream before the wait loop below begins.
                    if (_readImageTask == null)
                    {
                        _readImageTaskCancellationTokenSource?.Cancel();
                        _readImageTaskCancellationTokenSource?.Dispose();
                        _readImageTaskCancellationTokenSource = new CancellationTokenSource();
                        token = _readImageTaskCancellationTokenSource.Token;
                        _readImageTask = StartReadContinuousImageTask(token);
                    }
                    else
                    {
                        // The source is copied to a local so that a concurrent
                        // FinishContinuousCapture clearing the field cannot cause a null
                        // dereference. A cleared source means capture was just finished, and null
                        // is returned.
                        var tmpToken = _readImageTaskCancellationTokenSource;
                        if (tmpToken == null)
                            return null;
                        token = tmpToken.Token;
                    }

                    IImage tmp;
                    // The queue is polled every millisecond. Cancellation gives null, a reader
                    // that has ended throws, and no frame within CaptureTimeOut (1000 ms) logs a
                    // warning and gives null, so callers must handle null frames.
                    var beginTime = DateTime.Now;
                    // 指定のキューに来るまで待つ
                    while (!_captureHistoryBuffer.TryDequeue(out tmp))
                    {
                        Thread.Sleep(1);
                        if (token.IsCancellationRequested)
                            return null;

                        // A reader that ended without being cancelled has failed.
                        if (_readImageTask?.IsCompleted == true)
                            throw new Exception(@"画像読み取りタスクが異常終了しました。");

                        if ((DateTime.Now - beginTime).TotalMilliseconds > CaptureTimeOut)
                        {
                            // 指定時間が止まらなかったらエラー
                            LogManager.Logger.Warning(@"指定した画像取得インデックスを取得するタイムアウトが生じました。カメラの接続状態の設定などを確認してください。", null);
                            return null;
                        }
                    }

                    // Example: with a finite count of 5, the fifth returned frame brings the
                    // counter to 5. FinishContinuousCapture then stops the reader, sends the
                    // finish request and resets the counter to 0, and the next Capture call starts
                    // a new reader. Infinity configs never stop here.
                    _currentCaptureCount++;
                    var config = this._captureModeConfig as PluginLineFiniteCaptureModeConfig;
                    if (config != null &&
                        _currentCaptureCount >= (config.CaptureCount))
                    {
                        FinishContinuousCapture();
                    }

                    return tmp;
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown unchanged; timeouts and cancellation never reach
                // here because they return null.
                LogManager.Logger.Error(@"画像取得失敗しました。", ex, false);
                throw;
            }
        }

        /// <summary>
        /// 画像取得の終了します。
        /// </summary>
        public void FinishContinuousCapture()
        {
            try
            {
                #region 画像取得の終了のリクエストを行います。

                // When no reader is running, or the config is neither finite nor infinity, nothing
                // is requested. The finally block still drains the queue and resets the frame
                // counter.
                if (_readImageTask == null || !(_captureModeConfig is PluginLineFiniteCaptureModeConfig) && !(_captureModeConfig is PluginLineInfinityCaptureModeConfig))
                {
                    return;
                }

                // Cancelling first makes the reader's next cancellation check end its loop.
                _readImageTaskCancellationTokenSource?.Cancel();
                // タスクがキャンセルされているかどうかのフラグを読み込みをさせる
                try
                {
                    // The extra release wakes a reader blocked in WaitOne at once instead of after
                    // up to 1000 ms; it then reads that slot and exits at the cancellation check.
                    // If the semaphore is already at its maximum of 3, the exception is ignored.
                    _readSemaphore?.Release();
                }
                catch
                {
                }
                // The reader must have ended before the semaphores are reset below, or it could
                // take a slot signal meant for the next run. The task and token source are then
                // cleared so that the next continuous Capture starts a new reader.
                _readImageTask?.Wait();
                _readImageTask?.Dispose();
                _readImageTask = null;
                _readImageTaskCancellationTokenSource?.Dispose();
                _readImageTaskCancellationTokenSource = null;
                LogManager.Logger.Information(@"画像読み取りタスクを止めることに成功しました。",
                    null);

                // 画像取得のリクエストを行います。
                RequestMethod(RequestId.FinishContinuousCapture);

                // Both sides start the next run at slot 0, so the handshake counts go back to their
                // start values (nothing to read, three slots free); frames written but not read
                // would otherwise come first in the next run.
                while (_readSemaphore.WaitOne(0))
                {
                }
                // Releasing past the maximum of 3 throws SemaphoreFullException, which ends this
                // loop. For example, with one slot still held, the loop succeeds once and throws
                // on the second call.
                try
                {
                    while (true)
                    {
                        _writeSemaphore.Release();
                    }
                }
                catch (SemaphoreFullException)
                {
                }
                LogManager.Logger.Information(@"画像取得の終了のリクエストが完了しました。",
                    null);
                #endregion
                return;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(@"画像取得の終了に失敗しました。", ex, false);
                throw;
            }
            finally
            {
                // Runs on every exit, including the early return and failures, disposing queued
                // frames that were never handed out.
                DisposeCaptureHistoryBuffer();
                _currentCaptureCount = 0;
            }
        }

        /// <summary>
        /// プラグインのプロセスのメモリ使用量を取得します。
        /// </summary>
        public long GetProcessMemoryBytes()
        {
            // Returns 0 when no program is running. Refresh is needed because Process caches its
            // property values after the first read.
            if (_process == null) return 0;
            _process.Refresh();
            return _process.PrivateMemorySize64;
        }

        #region プライベートメソッド

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public PluginLineCameraManager(PluginImagingDeviceConfig config, string appDataDirectory)
        {
            // 設定が無かった時
            _config = config ?? throw new ArgumentNullException(@"プラグインのConfigが見つかりませんでした。");
            _appDataDirectory = appDataDirectory;
            _captureModeConfig = config.CaptureModeConfig;

            // Every semaphore name is prefixed with the config name. Managers with different names
            // therefore use separate semaphores, while another process opening the same names
            // shares them.
            var prefix = $"{config.Name}";

            // セマフォを生成
            _requestSemaphore = new Semaphore(0, 1, prefix + RequestSemaphoreName);
            // Request and response start at 0 with a maximum of 1, so each command gets exactly
            // one signal each way.
            _responseSemaphore = new Semaphore(0, 1, prefix + ResponseSemaphoreName);

            // Read starts at 0 of 3 (no frame ready) and write at 3 of 3 (all slots free),
            // matching the three slot pairs in SharedMemoryManager.
            _readSemaphore = new Semaphore(0, 3, prefix + ReadSemaphoreName);
            _writeSemaphore = new Semaphore(3, 3, prefix + WriteSemaphoreName);

            // 共有メモリを生成
            StartProcess();
        }

        /// <summary>
        /// プロセス内のデータ管理クラスを生成する。
        /// </summary>
        private void StartProcess()
        {
            LogManager.Logger.Information(@"初期化メソッドの処理の開始。",
                null);
            // プロセス内のデータ管理クラスを生成する
            _sharedMemoryManager = new SharedMemoryManager();
            // All areas are created under the config name with the config timeout, so the memory
            // exists before StartCapturing launches the program.
            _sharedMemoryManager.CreateNew(_config.Name, _config.Timeout);
            LogManager.Logger.Information(@"プロセス内のデータ管理クラスを生成する。",
                null);
        }

        /// <summary>
        /// プロセスを開始する。
        /// </summary>
        private void StartProcessCapture()
        {
            try
            {
                // Any program left from an earlier start is killed first, so only one program is
                // tracked at a time.
                CloseCapture();
                LogManager.Logger.Debug(@"プロセスを起動します。", null);
                _process = new Process();
                _process.StartInfo.UseShellExecute = false;
                _process.StartInfo.FileName = _config.ApplicationPath;
                _process.StartInfo.CreateNoWindow = true;
                // The capture program gets the shared memory name, the settings directory and this
                // process id as three arguments, whatever spaces they hold.
                foreach (var argument in new[] { _sharedMemoryManager.Name, _appDataDirectory, Process.GetCurrentProcess().Id.ToString() })
                {
                    _process.StartInfo.ArgumentList.Add(argument);
                }
                // A false result becomes a plain exception, so the catch below logs it, disposes
                // the Process object and rethrows.
                if (!_process.Start())
                {
                    throw new Exception();
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(@"プロセスの起動に失敗しました。", ex, false);
                _process.Dispose();
                _process = null;
                throw;
            }
        }

        private void CloseCapture()
        {
            // プロセスが既存していない時
            if (_process == null)
            {
                return;
            }
            LogManager.Logger.Debug(@"既存プロセスを終了します。", null);
            // Kill is followed by WaitForExit so the program has ended before a new one is
            // launched. If any step throws, only a warning is logged and _process keeps its
            // reference.
            try
            {
                _process.Kill();
                _process.WaitForExit();
                _process.Dispose();
                _process = null;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Warning(@"既存プロセスの終了に失敗しました。", ex);
            }
            LogManager.Logger.Debug(@"プロセス終了完了。", null);
        }

        private void RequestInitializeCamera()
        {
            try
            {
                #region 初期化メソッドのリクエストを行います。

                LogManager.Logger.Information(@"初期化メソッドのリクエストを行います。",
                    null);
                // The capture settings must be in shared memory before the InitializeCamera
                // request. The error code is checked afterwards, so a code other than 0 or 1 makes
                // StartCapturing fail.
                SetCapturedConfigToSharedMemory();

                RequestMethod(RequestId.InitializeCamera);

                ValidateErrorCode();

                LogManager.Logger.Information(@"初期化メソッドのリクエストが完了しました。",
                    null);
                #endregion
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(@"初期化メソッドのリクエストに失敗しました。", ex, false);
                throw;
            }
        }

        private void RequestTerminateMethod()
        {
            try
            {
                #region ビジョンの終了のリクエストを行います。

                LogManager.Logger.Information(@"ビジョンの終了のリクエストを行います。",
                    null);

                // Any continuous reader is stopped, and its finish request sent, before
                // TerminateCamera.
                FinishContinuousCapture();
                RequestMethod(RequestId.TerminateCamera);

                LogManager.Logger.Information(@"ビジョンの終了のリクエストが完了しました。",
                    null);

                #endregion
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(@"ビジョンの終了に失敗しました。", ex, false);
                throw;
            }
        }


        /// <summary>
        /// Packs the settings into six ints: slot 0 holds the mode value, 1 the IP address as
        /// converted by IpAddressConverter.ToInt, 2 the capture count, 3 the image height and 4 the
        /// overlap height, while slot 5 stays 0. Fields a mode lacks also stay 0; for example, an
        /// infinity config writes a count of 0.
        /// </summary>
        private void SetCapturedConfigToSharedMemory()
        {
            // 共有メモリにカメラのキャプチャパラメータを書き込みます。
            int[] objectToWrite =
            {
                (int)this._captureModeConfig.PluginCaptureMode,
                0,
                0,
                0,
                0,
                0
            };

            // The area config writes only the address and height. An unlisted config type leaves
            // every slot except the mode at 0.
            switch (this._captureModeConfig)
            {
                case PluginLineCaptureAreaModeConfig config:
                    {
                        objectToWrite[IpAddressConfigIndex] = IpAddressConverter.ToInt(config.IpAddress);
                        objectToWrite[ImageHeightConfigIndex] = config.ImageHeight;
                        break;
                    }
                case PluginLineInfinityCaptureModeConfig infinityConfig:
                    {
                        objectToWrite[IpAddressConfigIndex] = IpAddressConverter.ToInt(infinityConfig.IpAddress);
                        objectToWrite[ImageHeightConfigIndex] = infinityConfig.ImageHeight;
                        objectToWrite[OverlapImageHeightConfigIndex] = infinityConfig.OverlapImageHeight;
                        break;
                    }
                case PluginLineFiniteCaptureModeConfig finiteConfig:
                    {
                        objectToWrite[IpAddressConfigIndex] = IpAddressConverter.ToInt(finiteConfig.IpAddress);
                        objectToWrite[ImageHeightConfigIndex] = finiteConfig.ImageHeight;
                        objectToWrite[OverlapImageHeightConfigIndex] = finiteConfig.OverlapImageHeight;
                        objectToWrite[CaptureCountConfigIndex] = finiteConfig.CaptureCount;
                        break;
                    }
            }

            _sharedMemoryManager.CameraCaptureConfigMemory.Write(objectToWrite, objectToWrite.Length);
        }

        /// <summary>
        /// 連続キャプチャを行うタスクを開始します
        /// </summary>
        private async Task StartReadContinuousImageTask(CancellationToken cancellationToken)
        {
            LogManager.Logger.Information(@"画像読み取りタスクを開始します。",
                null);

            try
            {
                // 撮像記録モードを画像読み取りメソッドを非同期処理で行うように指定
                RequestMethod(RequestId.ContinuousCapture);

                // The loop runs on a pool thread so Capture can poll the queue meanwhile. Passing
                // the token also keeps Task.Run from starting the loop after cancellation.
                await Task.Run(() =>
                {
                    try
                    {
                        int readBufferIndex = 0;
                        while (true)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            // The 1000 ms timeout brings the loop back to the cancellation check
                            // even when no frame arrives.
                            if (_readSemaphore.WaitOne(CaptureTimeOut))
                            {
                                // An error code other than 0 or 1 throws and ends the reader,
                                // which Capture then reports.
                                ValidateErrorCode();

                                // 1回の読み取り
                                var img = ReadLinearImage(readBufferIndex);
                                // An empty frame is not queued, but its slot is released and the
                                // buffer index advances like any other.
                                if (img != null) _captureHistoryBuffer.Enqueue(img);
                                // Slots are read in turn 0, 1, 2, 0 and so on.
                                // FinishContinuousCapture resets the semaphores because the next
                                // reader starts again at slot 0.
                                readBufferIndex = (readBufferIndex + 1) % 3;

                                try
                                {
                                    // Gives the slot back to the writer; any exception, such as
                                    // releasing past 3, is ignored.
                                    this._writeSemaphore.Release();
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is a normal stop and is only logged.
                        LogManager.Logger.Information(@"RunReadContinuousImageTaskメソッド内。画像の非同期処理のキャンセルが行われました。",
                            null);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Logger.Error(@"RunReadContinuousImageTaskメソッド内。画像の非同期処理のタスクが失敗しました。",
                            ex, false);
                        DisposeCaptureHistoryBuffer();
                        // Rethrown into the outer catch, which only logs; the task ends and
                        // Capture then reports the failure.
                        throw;
                    }
                }, cancellationToken);

                LogManager.Logger.Debug(@"画像読み取りタスクが終了しました。", null);
            }
            catch (Exception ex)
            {
                // Every failure ends here and is only logged, so the returned task completes
                // without a fault. Capture notices that the reader ended through IsCompleted.
                LogManager.Logger.Error(@"画像読み取りタスクの実行中にエラーが発生しました。", ex, false);
            }
        }


        #region 共有メモリ関連

        /// <summary>
        /// リクエストIDを送る。
        /// </summary>
        private void RequestMethod(RequestId id)
        {
            // The lock serializes commands, so the reader's ContinuousCapture request and calls
            // from other threads cannot interleave their write, signal and wait steps.
            lock (_lockObject)
            {
                try
                {
                    // The request area holds 10 ints; only slot 0 carries the id and the rest are
                    // written as 0.
                    int[] requestArray = new int[RequestLength];
                    requestArray[RequestIndex] = (int)id;
                    _sharedMemoryManager.RequestIdMemory.Write(requestArray, requestArray.Length);
                    LogManager.Logger.Information(
                        $@"{id}の共有メモリの書き込みとハンドシェイクが完了しました。", null);
                }
                finally
                {
                    // Signalled in finally, so the signal happens even when the write throws. If
                    // the semaphore already holds its single count, Release throws
                    // SemaphoreFullException.
                    _requestSemaphore.Release();
                }

                // On timeout the request fails; the response memory would still hold an earlier
                // answer.
                if (!this._responseSemaphore.WaitOne(TimeOut))
                {
                    // タイムアウト
                    LogManager.Logger.Warning(
                        $@"セマフォResponse呼び出しがタイムアウトしました。", null);
                    throw new TimeoutException(@"セマフォResponse呼び出しがタイムアウトしました。");
                }

                // The one-int response is only logged; callers learn about failures through
                // ValidateErrorCode instead.
                int[] responseArray = new int[ResponseLength];
                _sharedMemoryManager.ResponseIdMemory.Read(responseArray, responseArray.Length);
                LogManager.Logger.Information(
                    $@"ハンドシェイクが完了_レスポンス{responseArray[ResponseIndex]}。", null);
            }
        }

        /// <summary>
        /// エラーコードのチェック
        /// </summary>
        private int ValidateErrorCode()
        {
            int[] data = new int[ErrorCodeLength];

            _sharedMemoryManager.ErrorCodeMemory.Read(data, data.Length);
            var response = data[ErrorCodeIndex];

            // Codes 0 (no error) and 1 (no image) are returned for the caller to act on; any other
            // code throws with the code in its message.
            if (response != NoError && response != NoImageError)
            {
                // エラーの時
                throw new Exception($"プラグイン内部でエラーが発生しました。 エラーコード: {response}");
            }

            return response;
        }

        /// <summary>
        /// 撮影する。
        /// </summary>
        private IImage ReadImageMethod()
        {
            try
            {
                // Single-shot frames always come from slot 0. A "no image" code returns null
                // without reading the slot.
                RequestMethod(RequestId.Capture);

                if (ValidateErrorCode() == NoImageError)
                {
                    return null;
                }

                return ReadLinearImage(0);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(@"ReadImageメソッド内。画像の読み込みに失敗しました。", ex, false);
                throw;
            }
        }

        /// <summary>
        /// リニア画像を読み込む。
        /// </summary>
        private IImage ReadLinearImage(int index)
        {
            // 共有メモリの指定の場所に保存されている画像のプロパティーを取り出します。
            int[] propertyArray = new int[ImagePropertyLength];
            // Each slot has a four-int header holding width, height, channels and depth, plus a
            // separate data area with the same index that holds the pixel bytes.
            _sharedMemoryManager.ImagePropertyMemories[index].Read(propertyArray, propertyArray.Length);
            int width = propertyArray[WidthIndex];
            int height = propertyArray[HeightIndex];
            int channels = propertyArray[ChannelsIndex];
            int depth = propertyArray[DepthIndex];

            // 共有メモリの指定の場所に保存されている画像を取り出します。
            int imageSize = width * height * channels * depth;
            // The byte count is width × height × channels × depth; for example, 4096 × 1000 × 3 ×
            // 1 = 12,288,000 bytes. The bytes are read before the size check below.
            byte[] imageByte = new byte[imageSize];
            _sharedMemoryManager.ImageByteMemories[index].Read(imageByte, imageSize);

            // A zero or negative width or height gives null; with either value at zero, the read
            // above asked for 0 bytes.
            if (width <= 0 || height <= 0)
            {
                LogManager.Logger.Error(@"指定したImageの幅か高さが０以下でした。",
                    null, false);
                return null;
            }

            switch (channels)
            {
                // Only 1- and 3-channel frames become images, with To8BitImage called on each
                // before it is returned. Other channel counts give null.
                case 1:
                case 3:
                    var image1b = new OpenCvImage(height, width, channels, depth, imageByte);
                    image1b.To8BitImage();
                    return image1b;
                default:
                    LogManager.Logger.Error(@"指定したImageのチャネル数が未対応のチャネル数でした。",
                        null, false);
                    return null;
            }
        }

        /// <summary>
        /// バッファをnull化
        /// </summary>
        private void DisposeCaptureHistoryBuffer()
        {
            if (_captureHistoryBuffer != null)
            {
                while (true)
                {
                    // Drains until the queue reports empty, disposing each frame as it is removed.
                    if (!this._captureHistoryBuffer.TryDequeue(out var result)) break;
                    result?.Dispose();
                }
            }
        }

        #endregion

        #endregion

        public void Dispose()
        {
            // StopCapturing runs first because it still needs the semaphores and shared memory
            // disposed below. It does nothing when capture was never started.
            StopCapturing();
            DisposeCaptureHistoryBuffer();
            _requestSemaphore?.Dispose();
            _responseSemaphore?.Dispose();
            _readSemaphore?.Dispose();
            _writeSemaphore?.Dispose();
            _sharedMemoryManager?.Dispose();
        }
    }
}
