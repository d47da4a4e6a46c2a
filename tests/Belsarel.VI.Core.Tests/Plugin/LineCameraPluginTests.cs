/*
 * Drives the line-camera plugin host through PluginImagingDevice in single-shot, finite and
 * infinite capture modes. The grabber's simulated frames encode their frame number in every pixel,
 * so the tests can tell which frames arrived and in what order. Environment variables control the
 * simulation's frame interval and a frame that times out, and the tests clear them in finally
 * blocks. The file also covers refusing an overlap larger than the image, converting IP addresses,
 * and how a config finds a CameraConfig saved next to its application.
 */
using System;
using System.IO;
using System.Linq;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Imaging.Plugin;
using Belsarel.VI.Core.Imaging.Plugin.LineCamera;
using Belsarel.VI.Core.Imaging.Plugin.LineCamera.Config;
using Belsarel.VI.Core.Imaging.Plugin.LineCamera.Config.CaptureMode;
using Belsarel.VI.Core.Tests.OpenCv;
using Xunit;

namespace Belsarel.VI.Core.Tests.Plugin
{
    [Trait("Native", "OpenCv")]
    public class LineCameraPluginTests
    {
        const string Folder = "010_BelsarelVICoreImagingPluginLineC";
        const string Executable = "Belsarel.VI.Core.Imaging.Plugin.LineCamera.Jai.Host";
        // The width in 010's shipped Camera.ini.
        const int Width = 256;

        /// <summary>
        /// Each device gets a unique name, the plugin path and the given capture mode, and appData
        /// becomes its settings folder.
        /// </summary>
        static PluginImagingDevice Device(IPluginLineCaptureModeConfig mode, string appData) =>
            new PluginImagingDevice(new PluginImagingDeviceConfig(Programs.UniqueName("line")) { ApplicationPath = Programs.Output(Folder, Executable), CaptureModeConfig = mode }, appData);

        /// <summary>The frame number the grabber stand-in computed this image from, checking every pixel.</summary>
        static int FrameNumber(IImage image, int height)
        {
            Assert.Equal((Width, height, 1), (image.Width, image.Height, image.ChannelNum));
            // Pixel (0,0) holds 7*frame mod 256, and 7*183 = 1281 = 5*256 + 1, so the product
            // recovers the frame modulo 256. For example, frame 3 gives 21, and 21*183 = 3843,
            // which is 3 mod 256.
            var frame = ImageFactory.At(image, 0, 0) * 183 % 256; // 183 = 1/7 mod 256
            var bytes = image.ToDataBytes();
            for (int y = 0; y < height; y++)
                for (int x = 0; x < Width; x++)
                    Assert.Equal((7 * frame + x + 3 * y) % 256, bytes[y * Width + x]);
            return frame;
        }

        /// <summary>
        /// Each image is disposed once its number is read. A null capture fails the test inside
        /// FrameNumber.
        /// </summary>
        static int[] Frames(PluginImagingDevice device, int count, int height) =>
            Enumerable.Range(0, count).Select(_ => { using var image = device.Capture(); return FrameNumber(image, height); }).ToArray();

        static void AssertConsecutive(int[] frames) =>
            Assert.True(frames.Zip(frames.Skip(1), (a, b) => b == a + 1).All(next => next), string.Join(",", frames));

        /// <summary>
        /// Strictly increasing allows gaps, because a continuous run may skip frames.
        /// </summary>
        static void AssertIncreasing(int[] frames) =>
            Assert.True(frames.Zip(frames.Skip(1), (a, b) => b > a).All(next => next), string.Join(",", frames));

        [Fact]
        public void SingleShotAndFiniteCapture()
        {
            var appData = Programs.TempFolder();
            try
            {
                using (var device = Device(new PluginLineCaptureAreaModeConfig("127.0.0.1", 80), appData))
                {
                    device.StartCapturing();
                    // The camera config is present once capture has started.
                    Assert.True(device.HasCameraConfig);
                    // The plugin got the settings folder whole: its logger made its folder there.
                    Assert.True(Directory.Exists(Path.Combine(appData, "Log")));
                    // In single-shot mode, two captures give two consecutive frames of 80 lines.
                    AssertConsecutive(Frames(device, 2, 80));
                    device.StopCapturing();
                }

                // This run uses a 60-line height, no overlap and 4 frames per grab.
                using (var device = Device(new PluginLineFiniteCaptureModeConfig("127.0.0.1", 60, 0, 4), appData))
                {
                    device.StartCapturing();
                    var first = Frames(device, 4, 60);
                    AssertConsecutive(first);
                    // The grab ended with its fourth frame: the next run starts right after it.
                    var second = Frames(device, 4, 60);
                    AssertConsecutive(first.Concat(second).ToArray());
                    device.StopCapturing();
                }
            }
            finally { Directory.Delete(appData, true); }
        }

        [Fact]
        public void InfiniteCaptureRestartsWithFreshFramesOnly()
        {
            var appData = Programs.TempFolder();
            // Frames every millisecond, so the plugin has written frames the host has not read when it finishes.
            Environment.SetEnvironmentVariable("ACAPLIB2_SIMULATED_FRAME_MS", "1");
            try
            {
                using var device = Device(new PluginLineInfinityCaptureModeConfig("127.0.0.1", 40, 0), appData);
                device.StartCapturing();
                var first = Frames(device, 6, 40);
                AssertIncreasing(first);
                // Frames left over from the finished run must be dropped, which the 200 ms pause
                // gives time to prove: every new frame must be newer than the old ones.
                device.FinishContinuousCapture();
                System.Threading.Thread.Sleep(200);
                var second = Frames(device, 6, 40);
                AssertIncreasing(second);
                Assert.True(second.Min() > first.Max(), string.Join(",", first) + " / " + string.Join(",", second));
                device.FinishContinuousCapture();
                device.StopCapturing();
            }
            finally
            {
                Environment.SetEnvironmentVariable("ACAPLIB2_SIMULATED_FRAME_MS", null);
                Directory.Delete(appData, true);
            }
        }

        [Fact]
        public void OverlapLargerThanTheImageIsRefused()
        {
            var appData = Programs.TempFolder();
            try
            {
                // An overlap of 41 lines on a 40-line image makes StartCapturing throw and leaves
                // the device stopped.
                using var device = Device(new PluginLineFiniteCaptureModeConfig("127.0.0.1", 40, 41, 2), appData);
                Assert.ThrowsAny<Exception>(() => device.StartCapturing());
                Assert.False(device.IsStartedCapturing);
            }
            finally { Directory.Delete(appData, true); }
        }

        [Fact]
        public void AGrabberTimeoutIsAnErrorAndTheNextCaptureWorks()
        {
            var appData = Programs.TempFolder();
            // The grabber's second frame times out.
            Environment.SetEnvironmentVariable("ACAPLIB2_SIMULATED_TIMEOUT_FRAME", "2");
            try
            {
                using var device = Device(new PluginLineCaptureAreaModeConfig("127.0.0.1", 30), appData);
                device.StartCapturing();
                using (var first = device.Capture()) Assert.Equal(1, FrameNumber(first, 30));
                Assert.Null(device.Capture());
                // Frame numbers keep counting through the timed-out frame, so the third capture is
                // frame 3.
                using (var third = device.Capture()) Assert.Equal(3, FrameNumber(third, 30));
                device.StopCapturing();

                // In a continuous run the timeout ends the run; the next run still serves frames.
                using var infinite = Device(new PluginLineInfinityCaptureModeConfig("127.0.0.1", 30, 0), appData);
                infinite.StartCapturing();
                using (var first = infinite.Capture()) Assert.Equal(1, FrameNumber(first, 30));
                Assert.Null(infinite.Capture());
                infinite.FinishContinuousCapture();
                // After FinishContinuousCapture the next run starts past the timed-out frame 2.
                using (var next = infinite.Capture()) Assert.True(FrameNumber(next, 30) > 2);
                infinite.StopCapturing();
            }
            finally
            {
                Environment.SetEnvironmentVariable("ACAPLIB2_SIMULATED_TIMEOUT_FRAME", null);
                Directory.Delete(appData, true);
            }
        }

        [Fact]
        public void IpAddressAndCameraConfig()
        {
            Assert.Equal("192.168.1.111", IpAddressConverter.ToString(IpAddressConverter.ToInt("192.168.1.111")));
            // A string with only three parts converts to 0.
            Assert.Equal(0, IpAddressConverter.ToInt("1.2.3"));

            var dir = Programs.TempFolder();
            try
            {
                // An empty folder holds no CameraConfig.
                Assert.Null(CameraConfig.Load(dir));
                // The config looks for a CameraConfig in the folder of its application path.
                var area = new PluginImagingDeviceConfig("c") { ApplicationPath = Path.Combine(dir, "plugin") };
                Assert.False(area.HasCameraConfig);
                new CameraConfig { IsLineCamera = true, IsValidInfiniteLength = true }.Save(dir);
                Assert.True(area.HasCameraConfig);
                Assert.True(area.IsLineCamera);
                Assert.True(area.IsValidInfiniteLengthCamera);
                new CameraConfig { IsLineCamera = false }.Save(dir);
                // The flag follows the newest saved file, so the config reads the file again on
                // each access rather than keeping the first value.
                Assert.False(area.IsLineCamera);
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
