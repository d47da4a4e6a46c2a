/*
 * Runs the plugin side of a request/response exchange with a host process over two shared-memory
 * blocks and two named semaphores. The constructor opens a config block named by communicationName
 * and a data block named by name, then the request and response semaphores. StartAsync launches
 * one background loop. The loop waits for a request signal, reads the request id from the config
 * block, raises CaptureRequested or TerminateRequested and writes the reply. Each pass through the
 * loop, successful or not, releases the response semaphore once.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Logging.NLog;

namespace Belsarel.VI.Core.Imaging.Plugin
{
    public class PluginImageDeviceCommunicator : IDisposable
    {
        private MemoryMappedFileAccessor _configAccessor;
        private MemoryMappedFileAccessor _dataAccessor;

        private const int TimeAwait = 10000; // ms

        private const string ConfigName = @"Config";

        #region Task

        private CancellationTokenSource _cancelSource;

        private bool _disposed;

        private Task _task;

        #endregion Task

        #region Event

        public EventHandler<CaptureEventArgs> CaptureRequested { get; set; }

        public EventHandler<EventArgs> TerminateRequested { get; set; }

        #endregion Event

        #region 通信用

        // シグナル用
        private readonly Semaphore _serverSemaphore;

        private readonly Semaphore _clientSemaphore;

        #endregion 通信用

        private bool _started;

        #region 通信プロトコル

        /// <summary>
        /// Protocol codes for the first int of the config block, the slot where the host also
        /// places its request id.
        /// </summary>
        private static int NotUsedSignal
        {
            get
            {
                return 0;
            }
        }

        private static int RequestSignal
        {
            get
            {
                return 1;
            }
        }

        private static int ResponseSignal
        {
            get
            {
                return 2;
            }
        }

        private static int TerminateRequestSignal
        {
            get
            {
                return 3;
            }
        }

        private static int RequestIdIndex
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Number of ints read for a request and written for a termination reply: only the id slot
        /// at index 0.
        /// </summary>
        private static int DataLength
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// The success code: only a reply carrying 0 copies image bytes into the data block.
        /// </summary>
        private static int ReturnCode
        {
            get
            {
                return 0;
            }
        }

        #endregion 通信プロトコル

        /// <summary>
        /// timeout is the lock wait in milliseconds for both accessors. Logging to log.txt under
        /// appDataDirectory, and the handler that logs unhandled exceptions, are set up only when
        /// that directory exists.
        /// </summary>
        public PluginImageDeviceCommunicator(string name, string communicationName, string appDataDirectory, string parentProcessIdStr, int timeout = 10000)
        {
            if(!string.IsNullOrEmpty(appDataDirectory) && Directory.Exists(appDataDirectory))
            {
                LogManager.Logger = new NLogLogger(Path.Combine(appDataDirectory, @"log.txt"), appDataDirectory, true, true);
                AppDomain.CurrentDomain.UnhandledException += static (s, e) =>
                {
                    LogManager.Logger.Error(@"Unhandled Exception", e?.ExceptionObject as Exception);
                };
            }

            ParentProcess.Monitor(parentProcessIdStr);
            // Both accessors use the opening constructor, so the host must already have created
            // the blocks and their lock semaphores; each accessor waits up to 10 seconds for its
            // semaphore.
            _configAccessor = new MemoryMappedFileAccessor(communicationName, timeout);
            _dataAccessor = new MemoryMappedFileAccessor(name, timeout);
            // The signal semaphores must exist; if one cannot be opened, the error is logged and
            // the communicator is not made.
            try
            {
                _serverSemaphore = Semaphore.OpenExisting(communicationName + AreaCamera.PluginAreaCameraManager.RequestSemaphoreName);
                _clientSemaphore = Semaphore.OpenExisting(communicationName + AreaCamera.PluginAreaCameraManager.ResponseSemaphoreName);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(@"Cannot open semaphore", e);
                throw;
            }
        }

        public Task StartAsync()
        {
            return StartAsyncInternal();
        }

        private async Task StartAsyncInternal()
        {
            // Only the first call starts the loop, and later calls complete at once. The task
            // returned by the first call completes only when the loop exits.
            if(!_started)
            {
                _started = true;

                // 多重起動されているかも知んないのでキャンセル
                _cancelSource?.Cancel();
                _cancelSource?.Dispose();
                _cancelSource = new CancellationTokenSource();

                var token = _cancelSource!.Token;

                // WaitOne below blocks with no timeout, so a cancellation is only seen at the top
                // of a pass, after the next request has been handled.
                _task = Task.Run(() =>
                {
                    while(true)
                    {
                        Thread.Sleep(1);
                        try
                        {
                            token.ThrowIfCancellationRequested();
                            _serverSemaphore?.WaitOne();
                            switch((RequestId)CommunicationIn())
                            {
                                case RequestId.Capture:
                                    {
                                        var args = new CaptureEventArgs();
                                        CaptureRequested?.Invoke(this, args);
                                        // The handler fills args synchronously. Its ErrorCode,
                                        // size, channels and bytes become the reply, with
                                        // RequestSignal as the first config int.
                                        CommunicationOut(RequestSignal, args.ErrorCode, args.ImageWidth, args.ImageHeight, args.ImageChannels, args.ImageBytes);
                                        break;
                                    }
                                // Terminate handlers run before the termination code is written,
                                // so the code is written only after they return.
                                case RequestId.Terminate:
                                    {
                                        OnTerminateRequested();
                                        CommunicationTermination();
                                        break;
                                    }
                                // An unknown id throws here and lands in the general catch, which
                                // logs it and keeps looping; the finally still releases the
                                // response semaphore.
                                default:
                                    throw new InvalidOperationException();
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            LogManager.Logger.Information(@"OperationCanceledException");
                            break;
                        }
                        catch (Exception e)
                        {
                            LogManager.Logger.Error(@"Error in communication thread", e);
                        }
                        finally
                        {
                            // Released after every pass, failed ones included, so one response
                            // signal follows each request even when a handler or a write throws.
                            _clientSemaphore?.Release();
                        }
                    }
                }, token);
                await _task.ConfigureAwait(false);
                LogManager.Logger.Information(@"Finished StartAsyncInternal");
            }
        }

        private void OnTerminateRequested()
        {
            LogManager.Logger.Information(@"Start Task Terminate");
            TerminateRequested?.Invoke(this, EventArgs.Empty);
            LogManager.Logger.Information(@"Finish Task Terminate");
        }

        /// <summary>
        /// Writes a capture reply. Example: width 640, height 480, 3 channels and returnCode 0 give
        /// config ints {1, 0, 640, 480, 3} and copy bytes into the data block. A nonzero returnCode
        /// skips the bytes and is only logged. Validation runs first, so an invalid size or channel
        /// count throws before either block changes, even for an error reply.
        /// </summary>
        private void CommunicationOut(int responseCode, int returnCode, int width, int height, int channels, byte[] bytes)
        {
            // 入力チェック
            if (width <= 0 || height <= 0)
            {
                LogManager.Logger.Error(@"Invalid image size.");
                throw new Exception(@"Invalid image size.");
            }

            switch (channels)
            {
                case 1:
                case 3:
                    break;
                default:
                    LogManager.Logger.Error(@"Invalid image channel");
                    throw new Exception(@"Invalid image channel");
            }

            if (_configAccessor == null)
            {
                throw new NullReferenceException(@"_configAccessor is null");
            }

            if (_dataAccessor == null)
            {
                throw new NullReferenceException(@"_dataAccessor is null");
            }

            try
            {
                var configValues = new int[] { responseCode, returnCode, width, height, channels };
                // The data block is written before the config block, and the loop releases the
                // response semaphore only after both. With returnCode 0, a null bytes array throws
                // at bytes.Length and is logged and rethrown below.
                if (returnCode == ReturnCode)
                {
                    _dataAccessor.Write(bytes, bytes.Length);
                }
                else
                {
                    LogManager.Logger.Error($@"ErrorCode is {returnCode}");
                }
                _configAccessor.Write(configValues, configValues.Length);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(@"Failed SentResult", e);
                throw;
            }
        }

        private int CommunicationIn()
        {
            if (_configAccessor == null)
            {
                throw new NullReferenceException(@"_configAccessor is null");
            }

            try
            {
                // Reads only the first int of the config block, which the loop casts to RequestId.
                var configValues = new int[DataLength];
                _configAccessor?.Read(configValues, configValues.Length);
                return configValues[RequestIdIndex];
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(@"Cannot load image data, open shared memory", e);
                throw;
            }
        }

        private void CommunicationTermination()
        {
            try
            {
                // Writes the single int 3 at offset 0, so the width, height and channel ints of an
                // earlier reply stay in the block.
                var configValues = new int[DataLength];
                configValues[RequestIdIndex] = TerminateRequestSignal;
                _configAccessor.Write(configValues, configValues.Length);
                LogManager.Logger.Information(@"Sent termination request to device");
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(@"Failed SentTerminationRequestCommand", e);
                throw;
            }
        }

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // Accessors are set to null, so later CommunicationIn or CommunicationOut calls throw
            // NullReferenceException naming the field instead of touching disposed handles.
            if (disposing)
            {
                _configAccessor?.Dispose();
                _configAccessor = null;
                _dataAccessor?.Dispose();
                _dataAccessor = null;
                _serverSemaphore?.Dispose();
                _clientSemaphore?.Dispose();
            }

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Support
    }
}
