// Stand-in for Windows named shared memory (System.IO.MemoryMappedFiles.MemoryMappedFile with a
// name), which .NET on Linux does not provide. Compiled into 008 only when not building on
// Windows; it takes the framework types' full names so 008's code stays as written (warning
// CS0436 is silenced there). The block is a file of the given capacity rounded up to the page
// size, as a Windows view is; views read and write it directly, so every process that opens the
// name sees the same bytes. The creator deletes it when disposed.
using System.Runtime.InteropServices;
using Belsarel.VI.Core.Imaging.Plugin;
using Microsoft.Win32.SafeHandles;

namespace System.IO.MemoryMappedFiles
{
    internal sealed class MemoryMappedFile : IDisposable
    {
        private const string Kind = "shm";
        private const long PageSize = 4096;
        private readonly SafeFileHandle handle;
        private readonly string path;
        private readonly bool isCreator;

        private MemoryMappedFile(SafeFileHandle handle, string path, bool isCreator)
        {
            this.handle = handle;
            this.path = path;
            this.isCreator = isCreator;
        }

        /// <summary>Creates the named block; throws IOException when the name exists.</summary>
        public static MemoryMappedFile CreateNew(string mapName, long capacity)
        {
            if (capacity <= 0) throw new ArgumentOutOfRangeException(nameof(capacity));
            var path = NamedObjectFile.PathOf(Kind, mapName);
            var handle = NamedObjectFile.Open(path, FileMode.CreateNew);
            RandomAccess.SetLength(handle, (capacity + PageSize - 1) / PageSize * PageSize);
            return new MemoryMappedFile(handle, path, true);
        }

        /// <summary>Opens a block another process created; throws FileNotFoundException when there is none.</summary>
        public static MemoryMappedFile OpenExisting(string mapName)
        {
            var path = NamedObjectFile.PathOf(Kind, mapName);
            return new MemoryMappedFile(NamedObjectFile.Open(path, FileMode.Open), path, false);
        }

        public MemoryMappedViewAccessor CreateViewAccessor() => new MemoryMappedViewAccessor(this.handle);

        public void Dispose()
        {
            if (this.isCreator)
                NamedObjectFile.Delete(this.path);
            this.handle.Dispose();
        }
    }

    internal sealed class MemoryMappedViewAccessor : IDisposable
    {
        private readonly SafeFileHandle handle;

        internal MemoryMappedViewAccessor(SafeFileHandle handle)
        {
            this.handle = handle;
        }

        public long Capacity => RandomAccess.GetLength(this.handle);

        public int ReadArray<T>(long position, T[] array, int offset, int count) where T : struct
        {
            var bytes = MemoryMarshal.AsBytes(array.AsSpan(offset, count));
            if (position + bytes.Length > this.Capacity) throw new ArgumentException("Not enough bytes in the view");
            RandomAccess.Read(this.handle, bytes, position);
            return count;
        }

        public void WriteArray<T>(long position, T[] array, int offset, int count) where T : struct
        {
            var bytes = MemoryMarshal.AsBytes(new ReadOnlySpan<T>(array, offset, count));
            if (position + bytes.Length > this.Capacity) throw new ArgumentException("Not enough bytes in the view");
            RandomAccess.Write(this.handle, bytes, position);
        }

        public void Dispose()
        {
        }
    }
}
