// Stand-in for the Windows named semaphore (System.Threading.Semaphore with a name), which .NET
// on Linux does not provide. Compiled into 008 only when not building on Windows; it takes the
// framework type's full name so 008's code stays as written (warning CS0436 is silenced there).
// The count and maximum live in a shared file and are changed under the file's lock, so they are
// shared across processes as on Windows; a wait polls the count every millisecond.
using System.Buffers.Binary;
using System.Diagnostics;
using System.IO;
using Belsarel.VI.Core.Imaging.Plugin;
using Microsoft.Win32.SafeHandles;

namespace System.Threading
{
    internal sealed class Semaphore : IDisposable
    {
        private const string Kind = "sem";
        private readonly SafeFileHandle handle;
        private readonly string path;
        private readonly bool isCreator;

        /// <summary>Creates the named semaphore, or opens it when the name exists (the counts are then ignored, as on Windows).</summary>
        public Semaphore(int initialCount, int maximumCount, string name)
        {
            if (maximumCount < 1 || initialCount < 0 || initialCount > maximumCount)
                throw new ArgumentOutOfRangeException(nameof(initialCount));
            this.path = NamedObjectFile.PathOf(Kind, name);
            try
            {
                this.handle = NamedObjectFile.Open(this.path, FileMode.CreateNew);
                this.isCreator = true;
                using (NamedObjectFile.Lock(this.handle))
                    this.Store(initialCount, maximumCount);
            }
            catch (IOException e) when (!(e is FileNotFoundException))
            {
                this.handle = NamedObjectFile.Open(this.path, FileMode.Open);
            }
        }

        private Semaphore(SafeFileHandle handle, string path)
        {
            this.handle = handle;
            this.path = path;
        }

        public static Semaphore OpenExisting(string name)
        {
            var path = NamedObjectFile.PathOf(Kind, name);
            try
            {
                return new Semaphore(NamedObjectFile.Open(path, FileMode.Open), path);
            }
            catch (FileNotFoundException)
            {
                throw new WaitHandleCannotBeOpenedException("No semaphore named " + name);
            }
        }

        public bool WaitOne() => this.WaitOne(Timeout.Infinite);

        public bool WaitOne(int millisecondsTimeout)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                lock (this.handle)
                using (NamedObjectFile.Lock(this.handle))
                {
                    var (count, maximum) = this.Load();
                    if (count > 0)
                    {
                        this.Store(count - 1, maximum);
                        return true;
                    }
                }
                if (millisecondsTimeout != Timeout.Infinite && watch.ElapsedMilliseconds >= millisecondsTimeout)
                    return false;
                Thread.Sleep(1);
            }
        }

        /// <summary>Adds one to the count and returns the count before; past the maximum it throws SemaphoreFullException.</summary>
        public int Release()
        {
            // The file lock belongs to the open file, so threads sharing this handle also take the monitor.
            lock (this.handle)
            using (NamedObjectFile.Lock(this.handle))
            {
                var (count, maximum) = this.Load();
                if (count >= maximum)
                    throw new SemaphoreFullException();
                this.Store(count + 1, maximum);
                return count;
            }
        }

        private (int count, int maximum) Load()
        {
            Span<byte> bytes = stackalloc byte[8];
            RandomAccess.Read(this.handle, bytes, 0);
            return (BinaryPrimitives.ReadInt32LittleEndian(bytes), BinaryPrimitives.ReadInt32LittleEndian(bytes.Slice(4)));
        }

        private void Store(int count, int maximum)
        {
            Span<byte> bytes = stackalloc byte[8];
            BinaryPrimitives.WriteInt32LittleEndian(bytes, count);
            BinaryPrimitives.WriteInt32LittleEndian(bytes.Slice(4), maximum);
            RandomAccess.Write(this.handle, bytes, 0);
        }

        public void Dispose()
        {
            if (this.isCreator)
                NamedObjectFile.Delete(this.path);
            this.handle.Dispose();
        }
    }
}
