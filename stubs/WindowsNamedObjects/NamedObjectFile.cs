// Stand-in for Windows named kernel objects, which .NET on Linux does not provide
// (PlatformNotSupportedException). Compiled into 008 only when not building on Windows.
// Each named object is a file under /dev/shm (or the temp folder), shared by every process that
// opens the same name; the creator deletes it when disposed.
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

        internal static SafeFileHandle Open(string path, FileMode mode) =>
            File.OpenHandle(path, mode, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);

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
