/*
 * Runs the plugin host executable through PluginImagingDevice against a camera server process that
 * listens on TCP and serves one picture. The tests check that captured frames equal the decoded
 * picture and that capture returns null while the server is down and works again once it returns.
 * They also check that a missing application is harmless, that the plugin exits once the parent
 * process it was given ends, and that the device config survives JSON for each line capture mode.
 * Programs supplies process starting and stopping, output paths, unique names and temporary
 * folders.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Imaging.Plugin;
using Belsarel.VI.Core.Imaging.Plugin.LineCamera.Config.CaptureMode;
using Belsarel.VI.Core.Serialization;
using Belsarel.VI.Core.Tests.OpenCv;
using Xunit;

namespace Belsarel.VI.Core.Tests.Plugin
{
    [Trait("Native", "OpenCv")]
    public class IProPluginTests
    {
        /// <summary>
        /// The build output folder and the assembly name from which Programs.Output forms the
        /// plugin host's path.
        /// </summary>
        const string IProFolder = "011_BelsarelVICoreImagingPluginTestH";
        const string IProName = "Belsarel.VI.Core.Imaging.Plugin.Test.Host.IPro";
        // The address in 011's shipped Config/<assembly>.appconfig.
        const string CameraAddress = "127.0.0.1";
        /// <summary>
        /// StartCamera hands this port to the camera program and probes the same address and port
        /// until it answers.
        /// </summary>
        const string CameraPort = "8765";

        static string IProExecutable => Programs.Output(IProFolder, IProName);

        /// <summary>
        /// Launches the camera program under dotnet with the address, port and picture path, then
        /// tries a TCP connection up to 100 times, 100 ms apart (about ten seconds). It returns on
        /// the first connection, fails at once if the process has exited, and throws
        /// TimeoutException when every try fails.
        /// </summary>
        static Process StartCamera(string picture)
        {
            var camera = Programs.StartDotnet(Programs.Output("stubs/IProCamera", "IProCamera.dll"), CameraAddress, CameraPort, picture);
            for (var i = 0; i < 100; i++)
            {
                Assert.False(camera.HasExited, "the camera stand-in could not listen on " + CameraPort);
                // The probe connection is disposed at once, because only whether it connects
                // matters.
                try { using var client = new TcpClient(CameraAddress, int.Parse(CameraPort)); return camera; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new TimeoutException("camera stand-in did not start");
        }

        [Fact]
        public void CapturesTheCameraPictureAndRecoversFromACameraError()
        {
            string folder = Programs.TempFolder();
            string picture = Path.Combine(folder, "picture.jpg");
            using var source = ImageFactory.Make(64, 48, 3, (x, y, c) => (byte)((x * 4 + y * 2 + c * 60) % 256));
            File.WriteAllBytes(picture, source.ToBytes(".jpg", 95));
            // JPEG is lossy, so the expected image is the decoded file rather than the source.
            using var expected = new Belsarel.VI.Core.Data.OpenCv.OpenCvImage(picture);

            var camera = StartCamera(picture);
            var config = new PluginImagingDeviceConfig(Programs.UniqueName("ipro")) { ApplicationPath = IProExecutable };
            using var device = new PluginImagingDevice(config, folder);
            try
            {
                device.StartCapturing();
                Assert.True(device.IsStartedCapturing);
                // Three captures in a row must each deliver the same picture.
                for (var i = 0; i < 3; i++)
                {
                    using var frame = device.Capture();
                    Assert.Equal((64, 48, 3), (frame.Width, frame.Height, frame.ChannelNum));
                    Assert.Equal(expected.GetSha256(), frame.GetSha256());
                }
                // While capturing, the plugin process reports memory use.
                Assert.True(device.GetProcessMemoryBytes() > 0);

                Programs.Stop(camera);
                camera = null;
                // With the server gone, Capture returns null rather than throwing. Setting camera
                // to null keeps finally from stopping the process twice.
                Assert.Null(device.Capture());
                camera = StartCamera(picture);
                // The device recovers on its own once the server is back, without restarting
                // capture.
                using (var again = device.Capture())
                    Assert.Equal(expected.GetSha256(), again.GetSha256());

                device.StopCapturing();
                Assert.False(device.IsStartedCapturing);
                Assert.Null(device.Capture());
                // After StopCapturing, captures return null and no process memory is reported.
                Assert.Equal(0, device.GetProcessMemoryBytes());
            }
            finally
            {
                if (camera != null) Programs.Stop(camera);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AMissingApplicationDoesNothing()
        {
            var config = new PluginImagingDeviceConfig("missing") { ApplicationPath = "/nonexistent/plugin" };
            using var device = new PluginImagingDevice(config, Path.GetTempPath());
            // A nonexistent application path does not throw: capture never starts and every later
            // call is harmless.
            device.StartCapturing();
            Assert.False(device.IsStartedCapturing);
            Assert.Null(device.Capture());
            device.FinishContinuousCapture();
            device.StopCapturing();
            Assert.Equal(0, device.GetProcessMemoryBytes());

            // A manager that never started its helper is disposed at once, asking no one to end.
            var watch = Stopwatch.StartNew();
            new Belsarel.VI.Core.Imaging.Plugin.AreaCamera.PluginAreaCameraManager(new PluginImagingDeviceConfig(Programs.UniqueName("idle")), Path.GetTempPath()).Dispose();
            // Ten seconds is the bound for disposing a manager that never started.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), watch.Elapsed.ToString());
        }

        [Fact]
        public void APluginEndsWhenItsHostProcessHasExited()
        {
            string folder = Programs.TempFolder();
            var config = new PluginImagingDeviceConfig(Programs.UniqueName("orphan")) { ApplicationPath = IProExecutable };
            using var hostSide = Programs.AreaHostSide(config, folder);
            // The short-lived sleep process acts as the parent whose exit the plugin has to
            // notice.
            using var parent = Process.Start(new ProcessStartInfo("sleep", "3") { UseShellExecute = false })!;
            // The plugin is started directly with the image name, the communication name, the
            // folder and the parent's process id.
            using var plugin = Process.Start(new ProcessStartInfo(IProExecutable) { UseShellExecute = false, ArgumentList = { config.ImageName, config.CommunicationName, folder, parent.Id.ToString() } })!;
            try
            {
                // The plugin must still be running 1.5 s in, while the parent lives, and must exit
                // within 5 s after the parent ends.
                Assert.False(plugin.WaitForExit(1500));
                parent.WaitForExit();
                Assert.True(plugin.WaitForExit(5000));
            }
            finally
            {
                // The plugin is killed if it is still alive, so the test leaves no process behind.
                if (!plugin.HasExited) plugin.Kill();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ConfigRoundTripsWithEachCaptureMode()
        {
            foreach (IPluginLineCaptureModeConfig mode in new IPluginLineCaptureModeConfig[]
            {
                new PluginLineCaptureAreaModeConfig("10.0.0.1", 100),
                new PluginLineFiniteCaptureModeConfig("10.0.0.2", 200, 10, 5),
                new PluginLineInfinityCaptureModeConfig("10.0.0.3", 300, 20),
            })
            {
                var config = new PluginImagingDeviceConfig("cam") { ApplicationPath = "/opt/plugin", CaptureModeConfig = mode, FriendlyName = "front" };
                var back = JsonSerializer.FromJsonString<PluginImagingDeviceConfig>(JsonSerializer.ToJsonString(config));
                // Timeout is never set, yet 5000 comes back, so it is the default that survives
                // the round trip.
                Assert.Equal(("cam", "/opt/plugin", "front", 5000), (back.Name, back.ApplicationPath, back.FriendlyName, back.Timeout));
                Assert.Equal(mode.GetType(), back.CaptureModeConfig.GetType());
                Assert.Equal((mode.IpAddress, mode.ImageHeight, mode.PluginCaptureMode), (back.CaptureModeConfig.IpAddress, back.CaptureModeConfig.ImageHeight, back.CaptureModeConfig.PluginCaptureMode));
                // The communication name is the device name with "Communication" appended.
                Assert.Equal("camCommunication", back.CommunicationName);
            }
            var finite = JsonSerializer.FromJsonString<PluginImagingDeviceConfig>(JsonSerializer.ToJsonString(new PluginImagingDeviceConfig("c") { CaptureModeConfig = new PluginLineFiniteCaptureModeConfig("a", 1, 2, 3) }));
            // The finite mode's own fields survive too. The constructor order is address, height,
            // overlap, count.
            Assert.Equal((2, 3), (((PluginLineFiniteCaptureModeConfig)finite.CaptureModeConfig).OverlapImageHeight, ((PluginLineFiniteCaptureModeConfig)finite.CaptureModeConfig).CaptureCount));
        }
    }
}
