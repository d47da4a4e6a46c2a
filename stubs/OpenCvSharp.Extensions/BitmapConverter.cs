// Stand-in for OpenCvSharp.Extensions.BitmapConverter (package OpenCvSharp4.Extensions, not served here).
// Only the two members the project calls: ToMat(Bitmap) and ToBitmap(Mat), copying 8-bit pixels
// row by row between a GDI+ bitmap and an OpenCV Mat for 1, 3 and 4 channels.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace OpenCvSharp.Extensions
{
    public static class BitmapConverter
    {
        /// <summary>Copies a bitmap into a new Mat: 8bpp indexed gives CV_8UC1, 24bpp CV_8UC3, 32bpp CV_8UC4 (BGR order as GDI+ stores it).</summary>
        public static Mat ToMat(this Bitmap src)
        {
            if (src == null) throw new ArgumentNullException(nameof(src));
            int channels;
            switch (src.PixelFormat)
            {
                case PixelFormat.Format8bppIndexed: channels = 1; break;
                case PixelFormat.Format24bppRgb: channels = 3; break;
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppPArgb:
                case PixelFormat.Format32bppRgb: channels = 4; break;
                default: throw new NotSupportedException("Not supported pixel format: " + src.PixelFormat);
            }
            var dst = new Mat(src.Height, src.Width, MatType.CV_8UC(channels));
            var data = src.LockBits(new Rectangle(0, 0, src.Width, src.Height), ImageLockMode.ReadOnly, src.PixelFormat);
            try
            {
                CopyRows(data.Scan0, data.Stride, dst.Data, (int)dst.Step(), src.Width * channels, src.Height);
            }
            finally
            {
                src.UnlockBits(data);
            }
            return dst;
        }

        /// <summary>Copies an 8-bit Mat with 1, 3 or 4 channels into a new bitmap (1 channel gets a grayscale palette).</summary>
        public static Bitmap ToBitmap(this Mat src)
        {
            if (src == null) throw new ArgumentNullException(nameof(src));
            if (src.Depth() != MatType.CV_8U) throw new NotSupportedException("Only 8-bit images are supported");
            PixelFormat format;
            switch (src.Channels())
            {
                case 1: format = PixelFormat.Format8bppIndexed; break;
                case 3: format = PixelFormat.Format24bppRgb; break;
                case 4: format = PixelFormat.Format32bppArgb; break;
                default: throw new NotSupportedException("Not supported channel count: " + src.Channels());
            }
            var dst = new Bitmap(src.Width, src.Height, format);
            if (format == PixelFormat.Format8bppIndexed)
            {
                var palette = dst.Palette;
                for (int i = 0; i < 256; i++) palette.Entries[i] = Color.FromArgb(i, i, i);
                dst.Palette = palette;
            }
            var data = dst.LockBits(new Rectangle(0, 0, src.Width, src.Height), ImageLockMode.WriteOnly, format);
            try
            {
                using (var continuous = src.IsContinuous() ? null : src.Clone())
                {
                    var source = continuous ?? src;
                    CopyRows(source.Data, (int)source.Step(), data.Scan0, data.Stride, src.Width * src.Channels(), src.Height);
                }
            }
            finally
            {
                dst.UnlockBits(data);
            }
            return dst;
        }

        static void CopyRows(IntPtr source, int sourceStride, IntPtr destination, int destinationStride, int rowBytes, int rows)
        {
            var row = new byte[rowBytes];
            for (int y = 0; y < rows; y++)
            {
                Marshal.Copy(source + y * sourceStride, row, 0, rowBytes);
                Marshal.Copy(row, 0, destination + y * destinationStride, rowBytes);
            }
        }
    }
}
