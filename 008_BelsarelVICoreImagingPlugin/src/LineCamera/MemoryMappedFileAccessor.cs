/*
 * Shares a fixed-size block of memory between processes by name, guarded by a named semaphore that
 * serves as a cross-process lock. One side uses the capacity constructor to create both the
 * semaphore and the block. The other side uses the timeout-only constructor, which waits for that
 * semaphore to appear and then opens the existing block. Read and Write each take the semaphore,
 * copy an array to or from offset zero, and release it in a finally block.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Threading;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera {
    public class MemoryMappedFileAccessor : IDisposable {
        private MemoryMappedFile _file;
        private MemoryMappedViewAccessor _accssor;

        private readonly string _name;
        private readonly int _capacity;
        private readonly int _timeOut;

        /// <summary>
        /// Named semaphore with one slot, so at most one holder across all processes that share the
        /// same name.
        /// </summary>
        private readonly Semaphore _waitHandle;
        private bool disposedValue;
        /// <summary>
        /// The semaphore name is the block name with a suffix, e.g. "Line1" gives "Line1Semaphore".
        /// </summary>
        private string mutextName => _name + "Semaphore";
        private const string _mutex = "Semaphore";
        private const int s_milliseconds = 1;
        private const int maximumCount = 1;

        /// <summary>
        /// Polls every millisecond for the creator's semaphore until more than timeOut milliseconds
        /// have passed since entry. For example, with timeOut 500 it gives up on the first check
        /// after 500 ms and throws.
        /// </summary>
        public MemoryMappedFileAccessor(string name, int timeOut) {
            _name = name;
            _timeOut = timeOut;
            var nowTime = DateTime.Now;

            while (true) {
                if ((DateTime.Now - nowTime).TotalMilliseconds > timeOut) {
                    LogManager.Logger.Error("RAM Lock Error!", null, false);
                    throw new Exception();
                }
                try {
                    _waitHandle = Semaphore.OpenExisting(mutextName);
                }
                catch (Exception ex) {
                    LogManager.Logger.Error("can not open MemoryMappedFile mutext:", ex, false);
                    LogManager.Logger.Information("reattempt to open ...", null, false);
                    Thread.Sleep(s_milliseconds);
                    continue;
                }
                break;
            }
            Init();
        }

        /// <summary>
        /// Starts the semaphore free (count 1 of 1) before creating the block, so an opener that
        /// finds the semaphore can then lock it.
        /// </summary>
        public MemoryMappedFileAccessor(string name, int capacity, int timeOut) {
            _name = name;
            _capacity = capacity;
            _timeOut = timeOut;

            _waitHandle = new Semaphore(maximumCount, maximumCount, mutextName);
            Create();
        }

        private void Create() {
            try {
                // CreateNew throws if a mapping with this name already exists; the error is logged
                // and rethrown.
                _file = MemoryMappedFile.CreateNew(_name, _capacity);
                _accssor = _file.CreateViewAccessor();
            }
            catch (Exception ex) {
                LogManager.Logger.Error("Can not Create MemoryMappedFile:", ex, false);
                throw;
            }
        }

        private void Init() {
            // The block is opened while the lock is held, so opening is serialized with other
            // holders' reads and writes.
            Lock();
            try {
                while (true) {
                    try {
                        _file = MemoryMappedFile.OpenExisting(_name);
                        break;
                    }
                    catch (Exception ex) {
                        LogManager.Logger.Error("can not open MemoryMappedFile:", ex, false);
                        LogManager.Logger.Information("reattempt to open ...", null, false);
                        Thread.Sleep(s_milliseconds);
                    }
                }
                // Without an offset or size, the view spans the whole mapping.
                _accssor = _file.CreateViewAccessor();
            }
            catch (Exception ex) {
                LogManager.Logger.Error("can not open MemoryMappedFile:", ex, false);
                throw;
            }
            finally {
                UnLock();
            }
        }

        public void Read<T>(T[] array, int length) where T : struct {
            Lock();
            try {
                // Copies length elements starting at byte zero. If no accessor exists, nothing is
                // copied.
                _accssor?.ReadArray(0L, array, 0, length);
            }
            catch (Exception ex) {
                LogManager.Logger.Error("MemoryMappedFile Read Error:", ex, false);
                throw;
            }
            finally {
                UnLock();
            }
        }

        public void Write<T>(T[] array, int length) where T : struct {
            Lock();
            try {
                _accssor?.WriteArray(0L, array, 0, length);
            }
            catch (Exception ex) {
                LogManager.Logger.Error("MemoryMappedFile Write Error:", ex, false);
                throw;
            }
            finally {
                UnLock();
            }
        }

        /// <summary>
        /// Waits at most _timeOut milliseconds, then throws without touching the block.
        /// </summary>
        private void Lock() {
            // If WaitOne returns false, the wait timed out; a null semaphore yields null, which is
            // not false, so no exception is thrown.
            if (_waitHandle?.WaitOne(_timeOut) == false) throw new TimeoutException("MemoryMappedFile lock timed out");
        }

        /// <summary>
        /// Every caller reaches this only after Lock returned, which keeps the count from exceeding
        /// its maximum of one.
        /// </summary>
        private void UnLock() => _waitHandle?.Release();

        protected virtual void Dispose(bool disposing) {
            // Repeated calls do nothing after the first.
            if (disposedValue) return;
            if (disposing) {
                _file?.Dispose();
                _accssor?.Dispose();
                _waitHandle.Dispose();
            }
            disposedValue = true;
        }

        public void Dispose() {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
