using System;
using System.Runtime.InteropServices;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Imaging
{

    public static class DeviceEnvironment
    {

        /// <summary>
        /// Extends the search path for native dlls. Same as Win32 API AddDllDirectory.
        /// </summary>
        public static void AddDllSearchPath(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            // Windows only: on other platforms the kernel32 import throws when it is first called.
            NativeMethods.AddDllDirectory(path);
        }

        /// <summary>
        /// Sets the search path for environment variable. If the passed paths are the same, the function is skipped.
        /// This function is used for psuedo environment for the target devices to be able to load some assemblies and use the dlls required by the devices.
        /// </summary>
        public static void MergeEnvironmentPath(string pathBefore, string pathAfter)
        {
            // Equal strings, including both null, return early; if only one is null, Split below
            // throws.
            if (pathBefore == pathAfter)
            {
                Belsarel.VI.Core.Logging.LogManager.Logger.Debug("Skip merging environment variable because two paths are the same.");
                return;
            }
            Belsarel.VI.Core.Logging.LogManager.Logger.Debug("Merge environment variable.");
            var result = ToSet(pathBefore, pathAfter);
            var result2 = ToSet(pathAfter, pathBefore);
            // The order is entries only in pathBefore, then entries only in pathAfter, then shared
            // ones in pathBefore's order. Before "A;B;C" and after "B;D" give "A;C;D;B;". Only the
            // process PATH changes.
            var env = result.unusedEnv + result2.unusedEnv + result.newEnv;
            Environment.SetEnvironmentVariable("PATH", env, EnvironmentVariableTarget.Process);
        }

        private static (string newEnv, string unusedEnv) ToSet(string pathBefore, string pathAfter)
        {
            string newEnv = "";
            string unusedEnv = "";
            // Empty segments are skipped, matching is case-sensitive, and repeated entries are
            // kept.
            foreach (var ethernetp in pathBefore.Split(';'))
            {
                if (string.IsNullOrEmpty(ethernetp))
                    continue;

                bool isInserted = false;
                foreach (var usbp in pathAfter.Split(';'))
                {
                    if (ethernetp.Equals(usbp))
                    {
                        isInserted = true;
                        newEnv += ethernetp + ";";
                        break;
                    }
                }
                if (isInserted)
                    continue;

                unusedEnv += ethernetp + ";";
            }

            return (newEnv, unusedEnv);
        }

        static class NativeMethods
        {
            [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "AddDllDirectory")]
            public static extern IntPtr AddDllDirectory(string path);
        }
    }
}
