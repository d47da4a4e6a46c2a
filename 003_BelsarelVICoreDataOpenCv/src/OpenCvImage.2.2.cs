using System;
using Belsarel.VI.Core.Data;
using OpenCvSharp;
using Color = System.Drawing.Color;

namespace Belsarel.VI.Core.Data.OpenCv
{
    public partial class OpenCvImage : Image
    {
        // YuyvToBgr, Yv12ToBgr, Nv12ToBgr, BayerRgToRgb, ToScalar and GetMatType repeat
        // OpenCvImage.6.2.cs member for member, so this region stays out of the build.
#if REPEATS_OPENCVIMAGE_6_2
        #region Static Methods

        public static OpenCvImage YuyvToBgr(int width, int height, byte[] src)
        {
            Mat destination = new Mat(height, width, MatType.CV_8UC3);
            try
            {
                using (Mat source = new Mat(height, width, MatType.CV_8UC2, src))
                {
                    Cv2.CvtColor(source, destination, ColorConversionCodes.YUV2BGR_YUY2);

                    OpenCvImage image = new OpenCvImage(destination);
                    destination = null;
                    return image;
                }
            }
            finally
            {
                destination?.Dispose();
            }
        }
        
        public static OpenCvImage Yv12ToBgr(int width, int height, byte[] src)
        {
            Mat destination = new Mat(height, width, MatType.CV_8UC3);
            try
            {
                using (Mat source= new Mat(height * 3 / 2, width, MatType.CV_8UC1, src))
                {
                    Cv2.CvtColor(source, destination, ColorConversionCodes.YUV2BGR_YV12);

                    OpenCvImage image = new OpenCvImage(destination);
                    destination = null;
                    return image;
                }
            }
            finally
            {
                destination?.Dispose();
            }
        }
        
        public static OpenCvImage Nv12ToBgr(int width, int height, byte[] src)
        {
            Mat destination = new Mat(height, width, MatType.CV_8UC3);
            try
            {
                using (Mat source= new Mat(height * 3 / 2, width, MatType.CV_8UC1, src))
                {
                    Cv2.CvtColor(source, destination, ColorConversionCodes.YUV2BGR_NV12);

                    OpenCvImage image = new OpenCvImage(destination);
                    destination = null;
                    return image;
                }
            }
            finally
            {
                destination?.Dispose();
            }
        }
        
        public static OpenCvImage BayerRgToRgb(int width, int height, byte[] src)
        {
            Mat destination = new Mat(height, width, MatType.CV_8UC3);
            try
            {
                using (Mat source = new Mat(height, width, MatType.CV_8UC1, src))
                {
                    Cv2.CvtColor(source, destination, ColorConversionCodes.BayerBG2BGR);

                    OpenCvImage image = new OpenCvImage(destination);
                    destination = null;
                    return image;
                }
            }
            finally
            {
                destination?.Dispose();
            }
        }

        private static Scalar ToScalar(Color color)
        {
            return new Scalar(color.B, color.G, color.R, color.A);
        }
        
        private static MatType GetMatType(int channels, int byteCount)
        {
            if (channels == 1)
            {
                if (byteCount == 8) return MatType.CV_8UC1;
                else if (byteCount == 16) return MatType.CV_16UC1;
            }
            else if (channels == 3)
            {
                if (byteCount == 8) return MatType.CV_8UC3;
                else if (byteCount == 16) return MatType.CV_16UC3;
            }
            
            throw new NotSupportedException(nameof(channels) + ":" + channels + ", " + nameof(byteCount) + ":" + byteCount);
        }
        
        #endregion
#endif
        
        #region Constructors/Destructors

        public void Show(string name)
        {
            Cv2.ImShow(name, mat);
            Cv2.WaitKey(1);
        }

        public void ShowStop(string name)
        {
            string windowName = name;
            Mat output = mat;
            Cv2.ImShow(windowName, output);
            Cv2.WaitKey();
            Cv2.DestroyWindow(name);
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    mat?.Dispose();
                    mat = null;
                }

                base.Dispose(disposing);

                disposed = true;
            }
        }

        #endregion
    }
}
