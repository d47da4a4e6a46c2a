// Stand-in for Windows named kernel objects, which .NET on Linux does not provide
// (PlatformNotSupportedException). Compiled into 008 only when not building on Windows.
// Each named object is a file under /dev/shm (or the temp folder), shared by every process that
// opens the same name; the creator deletes it when disposed. The creator also holds a lock on the
// file that the kernel drops when the creating process ends, however it ends; a name whose creator
// has ended counts as absent and is created afresh, as Windows drops an object with its last handle.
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

        private const int ReadWrite = 2, Create = 0x40, Exclusive = 0x80, CloseOnExec = 0x80000;
        private const int NoSuchFile = 2, FileExists = 17;
        // fcntl commands and lock types of open-file-description locks, and the byte the creator locks.
        private const int GetLock = 36, SetLock = 37;
        private const short WriteLock = 1, Unlocked = 2;
        private const long CreatorByte = 1L << 40;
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
            if (mode == FileMode.CreateNew) return CreateNew(path);
            var fd = open(path, ReadWrite | CloseOnExec, 0);
            if (fd < 0) throw Failure(path, Marshal.GetLastWin32Error());
            return new SafeFileHandle((System.IntPtr)fd, true);
        }

        /// <summary>
        /// Creates the file and takes the creator's lock on it; a file whose creator has ended is
        /// replaced. Creators take turns under the folder's lock, so no file is seen before it is locked.
        /// </summary>
        private static SafeFileHandle CreateNew(string path)
        {
            using var folder = new SafeFileHandle((System.IntPtr)open(Folder, CloseOnExec, 0), true);
            using (Lock(folder))
            {
                int fd;
                while ((fd = open(path, ReadWrite | Create | Exclusive | CloseOnExec, 0x1B6 /* 0666 */)) < 0)
                {
                    // Read before the probe, whose own calls would overwrite it.
                    var errno = Marshal.GetLastWin32Error();
                    if (errno != FileExists || !CreatorHasEnded(path)) throw Failure(path, errno);
                    File.Delete(path);
                }
                var creator = new FileRange { Type = WriteLock, Start = CreatorByte, Length = 1 };
                fcntl(fd, SetLock, ref creator);
                Created[path] = true;
                return new SafeFileHandle((System.IntPtr)fd, true);
            }
        }

        /// <summary>Whether no process holds the creator's lock on the file.</summary>
        private static bool CreatorHasEnded(string path)
        {
            var fd = open(path, ReadWrite | CloseOnExec, 0);
            if (fd < 0) return true;
            var probe = new FileRange { Type = WriteLock, Start = CreatorByte, Length = 1 };
            var result = fcntl(fd, GetLock, ref probe);
            close(fd);
            return result == 0 && probe.Type == Unlocked;
        }

        private static IOException Failure(string path, int errno)
        {
            if (errno == NoSuchFile) return new FileNotFoundException("No such named object", path);
            if (errno == FileExists) return new IOException("The named object exists: " + path);
            return new IOException("open failed: " + errno);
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

        [DllImport("libc", SetLastError = true)]
        private static extern int close(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int fcntl(int fd, int command, ref FileRange range);

        /// <summary>struct flock: the byte range a lock covers.</summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct FileRange
        {
            public short Type;
            public short Whence;
            public long Start;
            public long Length;
            public int ProcessId;
        }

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
