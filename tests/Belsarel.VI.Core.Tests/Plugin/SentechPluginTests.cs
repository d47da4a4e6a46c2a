/*
 * Runs the copied Sentech area-camera plugin program against simulated cameras, which are set
 * through process environment variables, and checks what reaches the host through
 * PluginImagingDevice. Each test copies the program's build output into a temporary folder with
 * its own camera settings file. It then captures frames and decodes each frame's id from its pixel
 * values. The variables are process-wide, so each test clears them in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Imaging.Plugin;
using Belsarel.VI.Core.Tests.OpenCv;
using Xunit;

namespace Belsarel.VI.Core.Tests.Plugin
{
    [Trait("Native", "OpenCv")]
    public class SentechPluginTests
    {
        const string Folder = "009_BelsarelVICoreImagingPluginAreaC";
        const string Executable = "Belsarel.VI.Core.Imaging.Plugin.AreaCamera.OmronSentech.Test.Host";
        const string Cameras = "127.0.0.11,64,48,Mono8;127.0.0.12,40,30,BayerRG8;127.0.0.13,36,20,BGR8";

        /// <summary>
        /// The copy gets a fresh Config folder holding only this file, so each program instance
        /// opens the camera named here; an empty address is written as an empty JSON string.
        /// </summary>
        static string Plugin(string address) =>
            Programs.Copy(Folder, Executable, ("Config/camera.config", "{\"ipAddress\": \"" + address + "\"}"));

        /// <summary>The frame id (mod 256) whose pixels the stand-in computed for this image, checking every pixel.</summary>
        static int FrameId(IImage image, Func<int, int, int, int> pattern)
        {
            // Every pattern used here is zero at pixel (0,0), so that pixel holds 3 * frame mod
            // 256, and multiplying by the inverse recovers the frame: frame 5 gives 15, and 15 *
            // 171 = 2565, which is 5 mod 256.
            var frame = ImageFactory.At(image, 0, 0) * 171 % 256; // 171 = 1/3 mod 256
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                    for (int c = 0; c < image.ChannelNum; c++)
                        Assert.Equal((3 * frame + pattern(x, y, c)) % 256, ImageFactory.At(image, x, y, c));
            return frame;
        }

        /// <summary>
        /// Starts one device, checks the shape and pattern of count captured frames and returns
        /// their ids. It also checks that the plugin process is running while capturing and gone
        /// once capturing stops, and deletes the copied program folder afterwards.
        /// </summary>
        static int[] CaptureFrames(string plugin, string appData, int count, Func<int, int, int, int> pattern, (int, int, int) shape)
        {
            var config = new PluginImagingDeviceConfig(Programs.UniqueName("sentech")) { ApplicationPath = plugin };
            using var device = new PluginImagingDevice(config, appData);
            device.StartCapturing();
            // The plugin got the settings folder whole: its logger made its folder there.
            Assert.True(Directory.Exists(Path.Combine(appData, "log.txt")));
            // ToArray runs the captures here, one after another, and each frame is disposed once
            // its id is read.
            var ids = Enumerable.Range(0, count).Select(_ =>
            {
                using var frame = device.Capture();
                Assert.Equal(shape, (frame.Width, frame.Height, frame.ChannelNum));
                return FrameId(frame, pattern);
            }).ToArray();
            Assert.True(Programs.IsRunning(plugin));
            device.StopCapturing();
            Assert.False(Programs.IsRunning(plugin));
            Directory.Delete(Path.GetDirectoryName(plugin)!, true);
            return ids;
        }

        [Fact]
        public void OpensTheConfiguredOrFirstCameraAndServesFreshFrames()
        {
            var appData = Programs.TempFolder();
            Environment.SetEnvironmentVariable("SENTECH_SIMULATED_CAMERAS", Cameras);
            try
            {
                // The Bayer pattern is the same across each 2x2 block, e.g. x of 0 and 1 both give
                // 0, so each block of the three-channel result must be uniform per channel.
                var bayer = CaptureFrames(Plugin("127.0.0.12"), appData, 4, (x, y, c) => 2 * (x / 2) + 4 * (y / 2) + 60 * c, (40, 30, 3));
                var color = CaptureFrames(Plugin("127.0.0.13"), appData, 3, (x, y, c) => x + 2 * y + 60 * c, (36, 20, 3));
                // With an empty address the first listed camera, 64 by 48 Mono8, is opened, as the
                // single-channel shape shows.
                var mono = CaptureFrames(Plugin(""), appData, 4, (x, y, c) => x + 2 * y, (64, 48, 1));
                // Strictly increasing ids show that every capture got a newer frame and never a
                // repeated one; the ids are joined into the failure message.
                foreach (var ids in new[] { bayer, color, mono })
                    Assert.True(ids.Zip(ids.Skip(1), (a, b) => a < b).All(increasing => increasing), string.Join(",", ids));

            }
            finally
            {
                Environment.SetEnvironmentVariable("SENTECH_SIMULATED_CAMERAS", null);
                Directory.Delete(appData, true);
            }
        }

        [Fact]
        public void ACameraLostWhileCapturingReachesTheHostAsNoImage()
        {
            var appData = Programs.TempFolder();
            Environment.SetEnvironmentVariable("SENTECH_SIMULATED_CAMERAS", "127.0.0.11,64,48,Mono8");
            Environment.SetEnvironmentVariable("SENTECH_SIMULATED_FRAME_MS", "200");
            Environment.SetEnvironmentVariable("SENTECH_SIMULATED_LOST_FRAME", "3");
            var plugin = Plugin("");
            try
            {
                var config = new PluginImagingDeviceConfig(Programs.UniqueName("lost")) { ApplicationPath = plugin };
                using var device = new PluginImagingDevice(config, appData);
                device.StartCapturing();
                // The first capture must already return an image, with an id from 1 to 3.
                using (var before = device.Capture())
                    Assert.InRange(FrameId(before, (x, y, c) => x + 2 * y), 1, 3);
                var captures = 1;
                // Loops until Capture returns null, counting images so that no more than three
                // arrive before the loss is reported.
                while (device.Capture() is IImage frame)
                {
                    Assert.InRange(FrameId(frame, (x, y, c) => x + 2 * y), 1, 3);
                    frame.Dispose();
                    Assert.True(++captures <= 3);
                }
                // Once null, the device keeps returning null rather than recovering, and stopping
                // afterwards still ends the plugin process.
                Assert.Null(device.Capture());
                device.StopCapturing();
                Assert.False(Programs.IsRunning(plugin));
            }
            finally
            {
                foreach (var name in new[] { "SENTECH_SIMULATED_CAMERAS", "SENTECH_SIMULATED_FRAME_MS", "SENTECH_SIMULATED_LOST_FRAME" })
                    Environment.SetEnvironmentVariable(name, null);
                Directory.Delete(appData, true);
                Directory.Delete(Path.GetDirectoryName(plugin)!, true);
            }
        }

        [Fact]
        public void AnAddressNoCameraHasEndsTheProgramAtStart()
        {
            var appData = Programs.TempFolder();
            Environment.SetEnvironmentVariable("SENTECH_SIMULATED_CAMERAS", Cameras);
            var config = new PluginImagingDeviceConfig(Programs.UniqueName("nocam")) { ApplicationPath = Plugin("127.0.0.99") };
            // The plugin is started by hand here, so the host's semaphores and shared memory are
            // created first, as the device would create them.
            using var hostSide = Programs.AreaHostSide(config, appData);
            // The arguments are the image memory name, the communication memory name, the settings
            // folder and this process's id, in that order.
            using var plugin = Process.Start(new ProcessStartInfo(config.ApplicationPath) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, ArgumentList = { config.ImageName, config.CommunicationName, appData, Environment.ProcessId.ToString() } })!;
            try
            {
                // Both pipes are read asynchronously before waiting, so a full output buffer
                // cannot block the plugin and stall the wait.
                var output = plugin.StandardOutput.ReadToEndAsync();
                var errors = plugin.StandardError.ReadToEndAsync();
                Assert.True(plugin.WaitForExit(20000));
                // A nonzero exit code marks the failed start, and the error stream must name the
                // address that has no camera.
                Assert.NotEqual(0, plugin.ExitCode);
                // The console log is written at once; the file log is buffered and may be cut by the exit.
                Assert.Contains("カメラ取得処理異常", output.Result);
                Assert.Contains("127.0.0.99", errors.Result);
            }
            finally
            {
                if (!plugin.HasExited) plugin.Kill();
                Environment.SetEnvironmentVariable("SENTECH_SIMULATED_CAMERAS", null);
                Directory.Delete(appData, true);
                Directory.Delete(Path.GetDirectoryName(config.ApplicationPath)!, true);
            }
        }
    }
}
