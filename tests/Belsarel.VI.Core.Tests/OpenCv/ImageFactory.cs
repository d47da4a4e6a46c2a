/*
 * Builds OpenCvImage inputs from per-pixel functions and reads single bytes back, so tests can
 * state the pixels they expect. Make fills an interleaved, row-major byte buffer. Gray and Box are
 * one-channel shortcuts to it. At copies an image's bytes out and reads a single value.
 */
using System;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;

namespace Belsarel.VI.Core.Tests.OpenCv
{
    /// <summary>Builds test images from a pixel function (channels in BGR order).</summary>
    static class ImageFactory
    {
        public static OpenCvImage Make(int width, int height, int channels, Func<int, int, int, byte> pixel)
        {
            var bytes = new byte[width * height * channels];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    for (int c = 0; c < channels; c++)
                        bytes[(y * width + x) * channels + c] = pixel(x, y, c);
            // The OpenCvImage constructor takes the height before the width, the reverse of Make's
            // parameters.
            return new OpenCvImage(height, width, channels, bytes);
        }

        public static OpenCvImage Gray(int width, int height, Func<int, int, byte> pixel) => Make(width, height, 1, (x, y, c) => pixel(x, y));

        /// <summary>A filled rectangle (value 255) on black.</summary>
        public static OpenCvImage Box(int width, int height, int left, int top, int boxWidth, int boxHeight) =>
            Gray(width, height, (x, y) => (byte)(x >= left && x < left + boxWidth && y >= top && y < top + boxHeight ? 255 : 0));

        /// <summary>
        /// Reads from a clone, which is disposed after the read, at offset (y·Width + x)·ChannelNum
        /// + c; for example, (30, 10) on a 60-wide gray image is byte 630. The formula holds only
        /// when rows are packed with no padding.
        /// </summary>
        public static byte At(IImage image, int x, int y, int c = 0)
        {
            using (var copy = image.Clone())
            {
                var bytes = new byte[image.Width * image.Height * image.ChannelNum];
                System.Runtime.InteropServices.Marshal.Copy(copy.Data, bytes, 0, bytes.Length);
                return bytes[(y * image.Width + x) * image.ChannelNum + c];
            }
        }
    }
}
