using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Belsarel.VI.Core.Tests.Plugin
{
    /// <summary>Finds the built programs of this solution and starts helper processes.</summary>
    static class Programs
    {
        static readonly string Root = FindRoot();
        static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Belsarel.VI.Core.sln"))) dir = dir.Parent!;
            return dir.FullName;
        }

        /// <summary>The built output of a project folder, e.g. Output("011_...", "name").</summary>
        public static string Output(string projectFolder, string fileName) =>
            Path.Combine(Root, projectFolder, "bin", Configuration, "net10.0", fileName);

        public static Process StartDotnet(string dll, params string[] args)
        {
            var info = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(dll);
            foreach (var arg in args) info.ArgumentList.Add(arg);
            var process = Process.Start(info)!;
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        public static void Stop(Process process)
        {
            if (!process.HasExited) { process.Kill(true); process.WaitForExit(); }
            process.Dispose();
        }

        public static string TempFolder()
        {
            // With a space, as in ordinary user folders.
            var path = Path.Combine(Path.GetTempPath(), "belsarel test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Lays out a program's build output in a new folder (files copied, sub-folders linked) with
        /// the given settings files written in place of the shipped ones; returns the executable.
        /// </summary>
        public static string Copy(string projectFolder, string executable, params (string path, string content)[] settings)
        {
            var source = Path.GetDirectoryName(Output(projectFolder, executable))!;
            var target = TempFolder();
            foreach (var file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(source).Where(d => Path.GetFileName(d) != "Config"))
                Directory.CreateSymbolicLink(Path.Combine(target, Path.GetFileName(dir)), dir);
            Directory.CreateDirectory(Path.Combine(target, "Config"));
            foreach (var (path, content) in settings)
                File.WriteAllText(Path.Combine(target, path), content);
            var exe = Path.Combine(target, executable);
            File.SetUnixFileMode(exe, File.GetUnixFileMode(Output(projectFolder, executable)));
            return exe;
        }

        /// <summary>Whether a process runs the given executable file.</summary>
        public static bool IsRunning(string executable) =>
            Directory.GetDirectories("/proc").Any(dir =>
            {
                try { return int.TryParse(Path.GetFileName(dir), out _) && new FileInfo(Path.Combine(dir, "exe")).LinkTarget == executable; }
                catch (Exception) { return false; }
            });

        /// <summary>
        /// The area-camera host's semaphores and shared memory, as PluginAreaCameraManager makes them,
        /// for starting a plugin program by hand; disposing releases the shared memory.
        /// </summary>
        public static IDisposable AreaHostSide(Belsarel.VI.Core.Imaging.Plugin.PluginImagingDeviceConfig config, string appData)
        {
            _ = new Belsarel.VI.Core.Imaging.Plugin.AreaCamera.PluginAreaCameraManager(config, appData);
            var communication = new Belsarel.VI.Core.Imaging.Plugin.MemoryMappedFileAccessor(config.CommunicationName, 5, config.Timeout);
            var image = new Belsarel.VI.Core.Imaging.Plugin.MemoryMappedFileAccessor(config.ImageName, 1024, config.Timeout);
            return new Both(communication, image);
        }

        sealed class Both : IDisposable
        {
            readonly IDisposable first, second;
            public Both(IDisposable first, IDisposable second) { this.first = first; this.second = second; }
            public void Dispose() { first.Dispose(); second.Dispose(); }
        }

        public static string UniqueName(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
    }
}
