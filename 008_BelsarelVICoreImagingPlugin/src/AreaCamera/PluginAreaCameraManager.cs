/*
 * Drives an area camera that lives in a separate helper process, exchanging data over a five-int
 * communication block and a 1 GiB image block in shared memory. StartCapturing creates both
 * blocks, launches the helper and proves the link with one capture. Every command goes through
 * PerformTaskRequest. It writes the ID, releases the request semaphore, waits up to 60 s on the
 * response semaphore and reads five ints back. StopCapturing and a failed start both release
 * memory and kill the helper; Dispose does this first and then frees the semaphores.
 */
using System;
using System.Diagnostics;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;

// ReSharper disable once CheckNamespace
namespace Belsarel.VI.Core.Imaging.Plugin.AreaCamera
{
    public class PluginAreaCameraManager : IPluginCameraManager, IDisposable
    {
        /// <summary>
        /// The suffix is appended to the configured communication name, e.g. "Cam1" becomes
        /// "Cam1ResponseHandShakeSemaphore" for the other constant, giving names the helper can
        /// open too.
        /// </summary>
        public const string RequestSemaphoreName = "RequestHandShakeSemaphore";
        public const string ResponseSemaphoreName = "ResponseHandShakeSemaphore";

        // Request命令ID定義
        public const int RequestCaptureID = 0;
        public const int RequestCaptureCompletedID = 1;
        public const int RequestTerminateID = 2;
        public const int RequestTerminateCompletedID = 3;

        // Request情報インデックス定義
        public const int RequestIndex = 0;
        public const int RequestLength = 1;

        // Information定義
        public const int NoError = 0;

        // Response情報インデックス定義
        private const int ResponseErrorCodeIndex = 1;
        private const int ResponseRowsIndex = 2;
        private const int ResponseColsIndex = 3;
        private const int ResponseChannelsIndex = 4;

        // Communication定義
        private const int RequestInfoLength = 5;

        /// <summary>
        /// Null when no helper exists; StopCapturing's HasExited check evaluates to false on null,
        /// so no terminate request is sent.
        /// </summary>
        private Process imagingApplicationProcess;
        private MemoryMappedFileAccessor communicationMemory;
        private MemoryMappedFileAccessor imageMemory;
        /// <summary>
        /// 60,000 ms = 60 s; a timeout produces a log warning, not an exception.
        /// </summary>
        private const int WaitTimeMs = 60000; // Debugger対応
        /// <summary>
        /// 1 GiB image block, e.g. 1,073,741,824 / 921,600 ≈ 1165 frames of 640x480x3 would fit.
        /// </summary>
        private const int MemoryCapacity = 1024 * 1024 * 1024;
        /// <summary>
        /// One request/response pair at a time, so concurrent Capture and StopCapturing calls
        /// cannot mix their data in the shared block.
        /// </summary>
        private readonly object mConnectionLock = new object();

        /// <summary>
        /// Replacing the value disposes the old accessor first.
        /// </summary>
        private MemoryMappedFileAccessor CommunicationMemory
        {
            get { return communicationMemory; }
            set
            {
                communicationMemory?.Dispose();
                communicationMemory = value;
            }
        }

        private MemoryMappedFileAccessor ImageMemory
        {
            get { return imageMemory; }
            set
            {
                imageMemory?.Dispose();
                imageMemory = value;
            }
        }

        /// <summary>
        /// Semaphores begin at 0 with a maximum of 1, so each side blocks until the other releases.
        /// </summary>
        public PluginAreaCameraManager(PluginImagingDeviceConfig config, string AppDataDirectory)
        {
            this.Config = config ?? throw new ArgumentNullException("config");
            this.AppDataDirectory = AppDataDirectory;
            var communicationName = config.CommunicationName;
            this.requestHandShakeSemaphore = new System.Threading.Semaphore(0, 1, communicationName + RequestSemaphoreName);
            this.responseHandShakeSemaphore = new System.Threading.Semaphore(0, 1, communicationName + ResponseSemaphoreName);
        }

        private readonly PluginImagingDeviceConfig Config;
        private readonly string AppDataDirectory;
        private readonly System.Threading.Semaphore requestHandShakeSemaphore;
        private readonly System.Threading.Semaphore responseHandShakeSemaphore;

        public void StartCapturing()
        {
            try
            {
                // Created before the helper starts, since the block names are passed to it on the
                // command line.
                CommunicationMemory = new MemoryMappedFileAccessor(Config.CommunicationName, RequestInfoLength, Config.Timeout);
                ImageMemory = new MemoryMappedFileAccessor(Config.ImageName, MemoryCapacity, Config.Timeout);

                StartImageApplication();

                // A throwaway capture whose failure triggers the cleanup below; a null result is
                // fine inside using.
                using (Capture()) { }
            }
            catch (Exception exception)
            {
                // Cleans up memory and process, then rethrows the original exception.
                LogManager.Logger.Error("撮影開始時エラー", exception);
                FinalizeMemory();
                TerminateImageApplication();
                throw;
            }
        }

        /// <summary>
        /// Wait Blocking
        /// </summary>
        public void StopCapturing()
        {
            try
            {
                // Only a running helper is asked to terminate; otherwise no one would answer.
                if (imagingApplicationProcess?.HasExited == false)
                {
                    PerformTaskRequest(RequestTerminateID);
                }
            }
            catch (Exception exception)
            {
                LogManager.Logger.Error("撮影終了失敗", exception);
                throw;
            }
            finally
            {
                // Always runs, so a failed terminate request still leaves no memory or helper
                // behind.
                FinalizeMemory();
                TerminateImageApplication();
            }
        }

        public IImage Capture()
        {
            // Returns null when no application path exists.
            if (!Config.IsExistsApplicationPath)
            {
                return null; // 撮像装置なし
            }

            try
            {
                int[] response = PerformTaskRequest(RequestCaptureID);
                // Index 1 holds the error code; indexes 2 to 4 hold rows, columns and channels.
                int errorCode = response[1];

                if (errorCode != NoError)
                {
                    throw new Exception("追加情報: Camera ErrorCode " + errorCode);
                }

                int numRows = response[2];
                int numCols = response[3];
                int numChannels = response[4];

                // Read
                var memoryLength = numRows * numCols * numChannels;
                // Example: 1 row x 4 cols x 3 channels = 12 bytes.
                byte[] buffer = new byte[memoryLength];
                ImageMemory?.Read<byte>(buffer, memoryLength); // We assume this read method synchronizes the memory process time.

                // The constructor takes columns first, then rows.
                return new OpenCvImage(numCols, numRows, numChannels, buffer);
            }
            catch (Exception exception)
            {
                LogManager.Logger.Error("撮像装置からの画像取得に失敗", exception);

                throw;
            }
        }

        private int[] PerformTaskRequest(int requestID)
        {
            lock (mConnectionLock)
            {
                try
                {
                    int[] request = new int[RequestInfoLength];
                    request[RequestIndex] = requestID;
                    // Indexes 1 to 4 of the request stay 0.
                    CommunicationMemory?.Write<int>(request, request.Length);

                    LogManager.Logger.Information($"RequestID = {requestID}", null, false);
                }
                finally
                {
                    // Signalling happens in finally, so the helper wakes even if writing fails.
                    requestHandShakeSemaphore?.Release();
                }

                // wait notice
                // タイムアウトは60秒
                if (!responseHandShakeSemaphore.WaitOne(WaitTimeMs))
                {
                    // The response block is read anyway after this warning.
                    LogManager.Logger.Warning("撮影に60秒以上時間を要しています。撮影終了抑止のための猶予時間として動作ログに記録します。", null);
                }

                int[] response = new int[RequestInfoLength];
                // When the block is null, the zero-filled array is returned unchanged.
                CommunicationMemory?.Read<int>(response, response.Length);
                LogManager.Logger.Information($"Response HandShake RequestID = {response[RequestIndex]}", null, false);

                return response;
            }
        }

        private void StartImageApplication()
        {
            try
            {
                // Ensures a single helper by killing any earlier one.
                TerminateImageApplication();

                // src/setting.hに依存
                imagingApplicationProcess = new Process();
                imagingApplicationProcess.StartInfo.UseShellExecute = false;
                imagingApplicationProcess.StartInfo.FileName = Config.ApplicationPath;
                imagingApplicationProcess.StartInfo.CreateNoWindow = true;
                // The helper receives the image block name, communication block name, data
                // directory and this process's ID, in that order.
                foreach (var argument in new[] { Config.ImageName, Config.CommunicationName, AppDataDirectory, Process.GetCurrentProcess().Id.ToString() })
                {
                    imagingApplicationProcess.StartInfo.ArgumentList.Add(argument);
                }
                if (!imagingApplicationProcess.Start())
                {
                    throw new Exception("撮影アプリケーション起動処理失敗");
                }
            }
            catch (Exception exception)
            {
                LogManager.Logger.Error("撮影アプリケーション起動時エラー", exception);
                imagingApplicationProcess.Dispose();
                imagingApplicationProcess = null;
                throw;
            }
        }

        public void FinishContinuousCapture()
        {
        }

        /// <summary>
        /// Kill, wait for exit, dispose, then null, so a later StartImageApplication sees no
        /// process.
        /// </summary>
        private void TerminateImageApplication()
        {
            if (imagingApplicationProcess != null)
            {
                imagingApplicationProcess.Kill();
                imagingApplicationProcess.WaitForExit();
                imagingApplicationProcess.Dispose();
                imagingApplicationProcess = null;
            }
        }

        /// <summary>
        /// The null assignments dispose again through the setters and leave the fields empty.
        /// </summary>
        private void FinalizeMemory()
        {
            CommunicationMemory?.Dispose();
            ImageMemory?.Dispose();
            CommunicationMemory = null;
            ImageMemory = null;
        }

        /// <summary>
        /// 0 without a helper; otherwise the helper's private memory in bytes.
        /// </summary>
        public long GetProcessMemoryBytes()
        {
            if (imagingApplicationProcess == null)
            {
                return 0;
            }

            return imagingApplicationProcess.PrivateMemorySize64;
        }

        #region IDispose Support
        /// <summary>
        /// The terminate handshake inside StopCapturing needs the semaphores, so they are disposed
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            StopCapturing();
            requestHandShakeSemaphore?.Dispose();
            responseHandShakeSemaphore?.Dispose();
        }
        #endregion
    }
}
