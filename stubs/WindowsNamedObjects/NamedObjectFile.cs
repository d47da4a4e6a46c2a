// Stand-in for Windows named kernel objects, which .NET on Linux does not provide
// (PlatformNotSupportedException). Compiled into 008 only when not building on Windows.
// Each named object is a file under /dev/shm (or the temp folder), shared by every process that
// opens the same name; the creator deletes it when disposed.
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Belsarel.VI.Core.Imaging.Plugin
{
    internal static class NamedObjectFile
    {
        private static readonly string Folder = Directory.Exists("/dev/shm") ? "/dev/shm" : Path.GetTempPath();

        internal static string PathOf(string kind, string name) =>
            Path.Combine(Folder, "belsarel-" + kind + "-" + name.Replace('/', '_').Replace('\\', '_'));

        private const int ReadWrite = 2, Create = 0x40, Exclusive = 0x80;
        private const int NoSuchFile = 2, FileExists = 17;
        private static readonly ConcurrentDictionary<string, bool> Created = new ConcurrentDictionary<string, bool>();

        static NamedObjectFile()
        {
            // As on Windows, a process's objects go when it ends, also when it was not disposed.
            System.AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                foreach (var path in Created.Keys) File.Delete(path);
            };
        }

        /// <summary>
        /// Opens (FileMode.Open) or creates (FileMode.CreateNew) the file with open(2), bypassing the
        /// runtime's own advisory locks, so the only lock on it is the one Lock takes.
        /// </summary>
        internal static SafeFileHandle Open(string path, FileMode mode)
        {
            var fd = open(path, mode == FileMode.CreateNew ? ReadWrite | Create | Exclusive : ReadWrite, 0x1B6 /* 0666 */);
            if (fd < 0)
            {
                var errno = Marshal.GetLastWin32Error();
                if (errno == NoSuchFile) throw new FileNotFoundException("No such named object", path);
                if (errno == FileExists) throw new IOException("The named object exists: " + path);
                throw new IOException("open failed: " + errno);
            }
            if (mode == FileMode.CreateNew) Created[path] = true;
            return new SafeFileHandle((System.IntPtr)fd, true);
        }

        /// <summary>Removes a file this process created.</summary>
        internal static void Delete(string path)
        {
            Created.TryRemove(path, out _);
            File.Delete(path);
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags, int mode);

        [DllImport("libc", SetLastError = true)]
        private static extern int flock(int fd, int operation);

        /// <summary>Blocks until this process holds the file's exclusive lock; disposing releases it.</summary>
        internal static System.IDisposable Lock(SafeFileHandle handle) => new FileLock(handle);

        private sealed class FileLock : System.IDisposable
        {
            private const int LockExclusive = 2;
            private const int Unlock = 8;
            private readonly SafeFileHandle handle;

            public FileLock(SafeFileHandle handle)
            {
                this.handle = handle;
                while (flock((int)handle.DangerousGetHandle(), LockExclusive) != 0)
                {
                    if (Marshal.GetLastWin32Error() != 4) // EINTR
                        throw new IOException("flock failed: " + Marshal.GetLastWin32Error());
                }
            }

            public void Dispose() => flock((int)this.handle.DangerousGetHandle(), Unlock);
        }
    }
}
