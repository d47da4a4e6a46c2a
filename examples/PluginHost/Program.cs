// Plays the inspection host's part against one plugin program: starts capturing through
// PluginImagingDevice, captures the given number of frames (saving each as PNG), and stops.
// Usage: PluginHost <plugin executable> <frame count> <output folder> [area|finite|infinite]
// The capture mode applies to line-camera plugins (a Config/ImagingApp.config beside them).
using System;
using System.IO;
using Belsarel.VI.Core.Imaging.Plugin;
using Belsarel.VI.Core.Imaging.Plugin.LineCamera.Config.CaptureMode;

namespace PluginHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 3 || !int.TryParse(args[1], out var frameCount))
            {
                Console.Error.WriteLine("usage: PluginHost <plugin executable> <frame count> <output folder> [area|finite|infinite]");
                return 2;
            }

            var outputFolder = Directory.CreateDirectory(args[2]).FullName;
            var mode = args.Length > 3 ? args[3] : "area";
            const int imageHeight = 100;
            var config = new PluginImagingDeviceConfig(Path.GetFileNameWithoutExtension(args[0]))
            {
                ApplicationPath = Path.GetFullPath(args[0]),
                CaptureModeConfig = mode switch
                {
                    "finite" => new PluginLineFiniteCaptureModeConfig("127.0.0.1", imageHeight, 0, frameCount),
                    "infinite" => new PluginLineInfinityCaptureModeConfig("127.0.0.1", imageHeight, 0),
                    _ => new PluginLineCaptureAreaModeConfig("127.0.0.1", imageHeight),
                },
            };

            using var device = new PluginImagingDevice(config, outputFolder);
            device.StartCapturing();
            for (var i = 0; i < frameCount; i++)
            {
                using var image = device.Capture();
                if (image == null)
                {
                    Console.WriteLine($"frame {i}: no image");
                    continue;
                }
                var path = Path.Combine(outputFolder, $"frame{i:D3}.png");
                image.SaveImage(path);
                Console.WriteLine($"frame {i}: {image.Width}x{image.Height}x{image.ChannelNum} -> {path}");
            }
            if (mode == "infinite")
                device.FinishContinuousCapture();
            device.StopCapturing();
            return 0;
        }
    }
}
