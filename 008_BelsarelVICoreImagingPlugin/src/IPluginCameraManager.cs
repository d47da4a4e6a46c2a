/*
 * Disposable contract through which callers drive a plugin camera's capture and query its process
 * memory use.
 */
namespace Belsarel.VI.Core.Imaging.Plugin
{
    public interface IPluginCameraManager : System.IDisposable
    {
        void StartCapturing();
        void StopCapturing();
        Data.IImage Capture();
        void FinishContinuousCapture();
        long GetProcessMemoryBytes();
    }
}
