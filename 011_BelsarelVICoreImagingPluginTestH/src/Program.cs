/*
 * Runs as a plug-in host process. Main takes the host name, app name, pipe name and an optional
 * settings directory from the command line, attaches capture and terminate handlers to a
 * PluginImageDeviceCommunicator and awaits StartAsync. On the first capture request, and again
 * after any failed one, it loads the config, builds an IProCommunicator and turns off the camera's
 * time display. Each capture decodes the returned JPEG with OpenCV and hands back its size,
 * channel count and raw pixel bytes, or error code -1 on any failure.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Serialization;
using OpenCvSharp;

namespace Belsarel.VI.Core.Imaging.Plugin.Test.Host.IPro;

internal class Program
{
    private static readonly int CaptureErrorCode = -1;

    private static bool IsInitialized = false;

    private static string HostName = "";
    private static IProCommunicator IProCommunicator = null;

    /// <summary>
    /// The entry point of the program, where the program control starts and ends.
    /// </summary>
    /// <param name="args">The command-line arguments.</param>
    private static async Task Main(string[] args)
    {
        // args must hold at least three entries; a fourth, if present, is the settings directory,
        // otherwise null is passed on.
        var hostName = args[0];
        var appName = args[1];
        var pipeName = args[2];

        string settingDirPath = null;
        if (args.Length > 3)
        {
            settingDirPath = args[3];
        }

        const int sleepTime = 10000;
        using var host = new PluginImageDeviceCommunicator(hostName, appName, pipeName
                                                           , settingDirPath, sleepTime);
        HostName = hostName;
        host.CaptureRequested += OnCaptureRequested;
        host.TerminateRequested += OnTerminateRequested;
        await host.StartAsync();
    }

    private static void OnCaptureRequested(object sender, CaptureEventArgs eventArgs)
    {
        try
        {
            if (!IsInitialized)
            {
                InitializeCameraSetting();
                // Set only after initialization succeeds, so a throw leaves it false and the next
                // request retries.
                IsInitialized = true;
            }

            var jpegImageBytes = IProCommunicator?.Capture();
            // Null when no communicator exists; throwing routes it to the catch, which reports the
            // error code.
            if (jpegImageBytes == null)
            {
                throw new ArgumentNullException(nameof(jpegImageBytes));
            }

            using var mat = Cv2.ImDecode(jpegImageBytes, ImreadModes.Color);

            eventArgs.ImageWidth = mat.Width;
            eventArgs.ImageHeight = mat.Height;
            eventArgs.ImageChannels = mat.Channels();

            // One byte per channel per pixel: a 640x480 image with 3 channels gives 921600 bytes.
            var capturedImage
                = new byte[eventArgs.ImageWidth * eventArgs.ImageHeight * eventArgs.ImageChannels];

            Marshal.Copy(mat.Data, capturedImage, 0, capturedImage.Length);
            eventArgs.ImageBytes = capturedImage;
        }
        catch (Exception)
        {
            eventArgs.ErrorCode = CaptureErrorCode;
            // Forces the next capture to build a fresh IProCommunicator and resend the time
            // display setting.
            IsInitialized = false;
            LogManager.Logger.Error($"エラーコードを送信します。 エラーコード：{CaptureErrorCode}");
        }
    }

    private static void InitializeCameraSetting()
    {
        LogManager.Logger.Information("カメラ初期設定開始");
        IProCommunicator
            = new IProCommunicator(LoadConfig(), HostName);
        IProCommunicator.HideTimeDisplay();
        LogManager.Logger.Information("カメラ初期設定完了");
    }

    private static void OnTerminateRequested(object sender, EventArgs eventArgs)
    {
        LogManager.Logger.Information("終了処理開始");
        // No communicator exists until a capture has initialized one, hence the null check.
        IProCommunicator?.Terminate();
        LogManager.Logger.Information("終了処理完了");
    }

    private static AppConfig LoadConfig()
    {
        var appDirectoryPath = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location);
        if (appDirectoryPath == null)
        {
            throw new ArgumentNullException(nameof(appDirectoryPath));
        }

        // Resolves to <entry assembly directory>/Config/<entry assembly name>.appconfig; an entry
        // assembly Host.dll gives Config/Host.appconfig beside it.
        var path = Path.Combine(appDirectoryPath, AppConfig.ConfigDirectoryName, AppConfig.FileName);
        if (!File.Exists(path))
        {
            LogManager.Logger.Error("設定ファイルが存在しません。 設定ファイルパス：" + path);
            throw new Exception();
        }

        return JsonSerializer.Deserialize<AppConfig>(path);
    }
}
