/*
 * Shares a fixed-size block of named shared memory between processes and lets only one access run
 * at a time through a named semaphore of count 1, whose name is the block name plus "Semaphore".
 * The three-argument constructor creates both the semaphore and the block, so that side must be
 * built first. The two-argument constructor opens the existing semaphore and then the existing
 * block. Read and Write each take the semaphore, copy an array at offset 0 of the block and
 * release it, waiting no longer than the configured timeout for the lock.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Threading;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Imaging.Plugin
{
    public class MemoryMappedFileAccessor : IDisposable
    {
        /// <summary>
        /// For a block named "Cam1" the semaphore is "Cam1Semaphore", so both processes derive the
        /// same name from the block name alone.
        /// </summary>
        private const string SemaphoreName = @"Semaphore";
        /// <summary>
        /// An initial and maximum count of 1 lets only one holder across all processes hold the
        /// semaphore at a time.
        /// </summary>
        private const int InitialCount = 1;
        private const int MaximumCount = 1;
        private readonly Semaphore _semaphore;
        private MemoryMappedFile _mappedFile;
        private MemoryMappedViewAccessor _view;

        /// <summary>
        /// Set only by the creating constructor; an opening accessor leaves it 0, and its view
        /// covers the whole existing block.
        /// </summary>
        private readonly int _capacity;
        private readonly string _name;
        private readonly int _timeout;

        private string SemaphoreNameAlongWithFileName
        {
            get
            {
                return _name + SemaphoreName;
            }
        }

        /// <summary>
        /// Opening side: retries Semaphore.OpenExisting about every millisecond, and once more than
        /// 10000 ms have passed since the first try it logs and throws a plain Exception. The block
        /// itself is opened afterwards by InitializeReader.
        /// </summary>
        public MemoryMappedFileAccessor(string name, int timeOut)
        {
            _name = name;
            _timeout = timeOut;

            const int tryConnectTimeout = 10000;
            var startTryConnectTime = DateTime.Now;
            do
            {
                if ((DateTime.Now - startTryConnectTime).TotalMilliseconds > tryConnectTimeout)
                {
                    LogManager.Logger.Error("Cannot create MemoryMappedFileAccessor", null);
                    throw new Exception();
                }

                try
                {
                    _semaphore = Semaphore.OpenExisting(SemaphoreNameAlongWithFileName);
                }
                catch (Exception e)
                {
                    LogManager.Logger.Error(@"Cannot open semaphore", e);
                    LogManager.Logger.Information(@"Retry to open semaphore");
                    Thread.Sleep(1);
                    continue;
                }

                break;
            } while (true);

            InitializeReader();
        }

        /// <summary>
        /// Creating side: makes the semaphore with one free slot, then a new block of capacity
        /// bytes; an opening accessor in another process waits for the semaphore made here.
        /// </summary>
        public MemoryMappedFileAccessor(string name, int capacity, int timeOut)
        {
            _name = name;
            _capacity = capacity;
            _timeout = timeOut;
            _semaphore = new Semaphore(InitialCount, MaximumCount, SemaphoreNameAlongWithFileName);

            InitializeWriter();
        }

        private void InitializeWriter()
        {
            try
            {
                // CreateNew fails if a block with this name already exists; the error is logged
                // and rethrown, so the constructor throws.
                _mappedFile = MemoryMappedFile.CreateNew(_name, _capacity);
                _view = _mappedFile.CreateViewAccessor();
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(@"Cannot open MemoryMappedFileAccessor", e);
                throw;
            }
        }

        private void InitializeReader()
        {
            // Opening happens while the semaphore is held, and the finally releases it whether
            // opening succeeds or throws.
            Lock();
            try
            {
                // Retries OpenExisting about every millisecond with no limit of its own; only the
                // wait for the lock is bounded by the timeout.
                while (true)
                {
                    try
                    {
                        _mappedFile = MemoryMappedFile.OpenExisting(_name);
                        break;
                    }
                    catch (Exception e)
                    {
                        LogManager.Logger.Error(@"Cannot open MemoryMappedFileAccessor", e);
                        LogManager.Logger.Information(@"Retry to open Memorymappedfileaccessor");
                        Thread.Sleep(1);
                    }
                }
                _view = _mappedFile.CreateViewAccessor();
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(@"Cannot open MemoryMappedFileAccessor", e);
                throw;
            }
            finally
            {
                Release();
            }
        }

        public void Read<T>(T[] array, int length) where T : struct
        {
            // Lock sits outside the try: a TimeoutException propagates without being logged and
            // without a Release, since nothing was acquired.
            Lock();
            try
            {
                // Copies length elements from offset 0 of the block into the array starting at
                // index 0; with no view nothing is read and the array is unchanged.
                _view?.ReadArray<T>(0, array, 0, length);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(@"Cannot read MemoryMappedFileAccessor", e);
                throw;
            }
            finally
            {
                Release();
            }
        }

        public void Write<T>(T[] array, int length) where T : struct
        {
            Lock();
            try
            {
                // Every write starts at offset 0 and overwrites the start of the block, while
                // bytes beyond length keep their earlier contents.
                _view?.WriteArray<T>(0, array, 0, length);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(@"Cannot write to MemoryMappedFileAccessor", e);
                throw;
            }
            finally
            {
                Release();
            }
        }

        /// <summary>
        /// Waits at most the timeout given to the constructor, in milliseconds, then throws
        /// without touching the block.
        /// </summary>
        private void Lock()
        {
            if (!_semaphore.WaitOne(_timeout))
            {
                throw new TimeoutException(@"Timed out waiting for MemoryMappedFileAccessor");
            }
        }

        private void Release()
        {
            _semaphore.Release();
        }

        #region IDisposable Support

        private bool _disposed = false;

        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls return here, so each handle is disposed once.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _mappedFile?.Dispose();
                _view?.Dispose();
                _semaphore.Dispose();
            }

            _disposed = true;
        }

        public void Dispose()
        {
            // このコードは変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
