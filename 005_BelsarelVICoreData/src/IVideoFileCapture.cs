/*
 * Declares a disposable video reader exposing the FourCC codec code, frame rate, frame size and
 * count, and one frame per Capture call.
 */
using System;

namespace Belsarel.VI.Core.Data
{
    public interface IVideoFileCapture : IDisposable
    {
        string FourCC { get; }
        double Fps { get; }
        int FrameWidth { get; }
        int FrameHeight { get; }
        int FrameCount { get; }
        bool IsSupported { get; }
        IImage Capture(int frame);
        void Release();
    }
}
