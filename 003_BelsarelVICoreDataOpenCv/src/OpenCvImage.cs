/*
 * Wraps an OpenCV Mat as the library's image type, building it from a file, encoded bytes, raw
 * pixel buffers, a Bitmap or an existing Mat. Its size and layout properties read straight from
 * that Mat. Most methods build a new OpenCvImage from a derived Mat, such as split channels,
 * equalized, flipped, zeroed, averaged, aligned or reshaped data. EqualizeHistImage and DrawRect
 * change the held Mat in place. Per-channel intermediates are disposed in finally blocks, and the
 * returned image belongs to the caller. The static CreateMeanImage reads files one after another
 * and folds each crop into a single running average.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using OpenCvSharp;
using OpenCvSharp.Extensions;
// ReSharper disable CommentTypo

// ReSharper disable InconsistentNaming

using Cv = OpenCvSharp.Cv2;
using OpenCvFlipMode = OpenCvSharp.FlipMode;
using Logger = Belsarel.VI.Core.Logging.LogManager;

namespace Belsarel.VI.Core.Data.OpenCv
{
    public partial class OpenCvImage : Image
    {
        /// <summary>
        /// The Mat that every property and method reads or replaces; EqualizeHistImage swaps it for
        /// a new one.
        /// </summary>
        private Mat mat;
        private bool disposed;

        public override int ChannelNum => mat.Channels();
        public override int Width => mat.Width;
        public override int Height => mat.Height;
        public override IntPtr Data => mat.Data;
        /// <summary>
        /// Total pixel count times bytes per pixel: a 640x480 CV_8UC3 image gives 307200 * 3 =
        /// 921600 bytes.
        /// </summary>
        public override int DataSize => (int) mat.Total() * mat.ElemSize();
        public override int ElemSize1 => mat.ElemSize1();

        public OpenCvImage(String filePath)
        {
            // AnyColor keeps the file's colour format, but unlike Unchanged it does not keep an
            // alpha channel or a bit depth other than 8.
            mat = Cv.ImRead(filePath, ImreadModes.AnyColor);
        }

        public OpenCvImage(String filePath, Boolean unchanged)
        {
            // Unchanged keeps alpha and the stored depth, so a PNG with transparency loads with
            // four channels.
            if (unchanged)
            {
                mat = Cv.ImRead(filePath, ImreadModes.Unchanged);
            }
            else
            {
                mat = Cv.ImRead(filePath, ImreadModes.AnyColor);
            }
        }

        public OpenCvImage(Byte[] imageBytes)
        {
            // Decodes an encoded image (for example PNG or JPEG bytes) held in memory, with the
            // same colour rule as the file constructor.
            mat = Cv.ImDecode(imageBytes, ImreadModes.AnyColor);
        }

        public OpenCvImage(Byte[] imageBytes, Boolean unchanged)
        {
            if (unchanged)
            {
                mat = Cv.ImDecode(imageBytes,ImreadModes.Unchanged);
            }
            else
            {
                mat = Cv.ImDecode(imageBytes, ImreadModes.AnyColor);
            }
        }

        public OpenCvImage(Int32 h, Int32 w, Int32 c, Byte[] bitmapBytes)
        {
            // Every unmatched channel count throws below, so this initial value only satisfies
            // definite assignment.
            MatType temp = MatType.CV_8UC4;
            switch (c)
            {
                case 1:
                    temp = MatType.CV_8UC1;
                    break;
                case 3:
                    temp = MatType.CV_8UC3;
                    break;
                case 4:
                    temp = MatType.CV_8UC4;
                    break;
                default:
                    // Only 1, 3 or 4 channels of 8-bit data are accepted; the byte array is
                    // expected to hold h * w * c bytes, row by row with no padding.
                    throw new ArgumentOutOfRangeException($@"{nameof(c)}传入的值不正确");
            }

            mat = new Mat(h, w, temp, bitmapBytes);
        }
       
        public OpenCvImage(Int32 h, Int32 w, Int32 c)
        {
            // Any c other than 1 or 3 falls back to four channels here, whereas the byte-array
            // constructor throws instead.
            MatType t = MatType.CV_8UC4;
            if (c == 1)
            {
                t = MatType.CV_8UC1;
            }
            else if (c == 3)
            {
                t = MatType.CV_8UC3;
            }

            // Mat.Zeros yields a matrix expression; the cast evaluates it into a real all-zero
            // Mat.
            mat = (Mat) Mat.Zeros(h, w, t);
        }

        public OpenCvImage(IntPtr unmanagedData, Int32 channelNum, Int32 width, Int32 height, Int32 channelDepth)
        {
            // Buffer size assumes tightly packed rows: 3 channels, 100 x 50 pixels at depth 8
            // gives 3 * 100 * 50 * 1 = 15000 bytes.
            var bytedata = new byte[channelNum * width * height * (channelDepth / 8)];
            // Marshal.Copy copies the unmanaged pixels into this managed array before the Mat is
            // built from it.
            System.Runtime.InteropServices.Marshal.Copy(unmanagedData, bytedata, 0, bytedata.Length);
            mat = new Mat(height, width,
                GetMatType(channelNum, channelDepth),
                bytedata);
        }

        internal OpenCvImage(Mat image)
        {
            // Stores the given Mat itself, not a copy; the methods below use this to hand freshly
            // computed Mats to a new image.
            mat = image;
        }

        public OpenCvImage(Bitmap bitmap)
        {
            // BitmapConverter maps the Bitmap's pixel format to a matching Mat type.
            mat = BitmapConverter.ToMat(bitmap);
        }

        public override IList<IImage> Split()
        {
            var imageList = new List<IImage>();
            // One single-channel image per channel, in OpenCV order B, G, R, A; callers must
            // dispose every element.
            foreach (var subMat in mat.Split())
            {
                imageList.Add(new OpenCvImage(subMat));
            }

            return imageList;
        }

        /// <summary>
        /// Returns one channel or the colour part of this image as a new image. A 1-channel image
        /// only accepts Gray and returns a clone. A 3-channel image rejects BGRA, and any image
        /// with more than one channel rejects Gray.
        /// </summary>
        public override IImage CreateSplitImage(ColorType color)
        {
            switch (ChannelNum)
            {
                case 1:
                    if (color == ColorType.Gray)
                    {
                        return Clone();
                    }
                    throw new ArgumentOutOfRangeException($@"{nameof(color)}传入的值不正确");
                case 3:
                    if (color == ColorType.BGRA)
                    {
                        throw new ArgumentOutOfRangeException($@"{nameof(color)}传入的值不正确");
                    }
                    break;
            }

            if (color == ColorType.Gray)
            {
                throw new ArgumentOutOfRangeException($@"{nameof(color)}传入的值不正确");
            }

            // The split channels are temporary and are disposed in the finally block; only clones
            // or the merged result leave this method.
            var colorImageList = Split();
            try
            {
                switch (color)
                {
                    // B, G and R are taken by index 0, 1 and 2 of the split list.
                    case ColorType.B:
                        return colorImageList[0].Clone();
                    case ColorType.G:
                        return colorImageList[1].Clone();
                    case ColorType.R:
                        return colorImageList[2].Clone();
                    case ColorType.BGR:
                        if (ChannelNum == 3)
                        {
                            return Clone();
                        }
                        if (ChannelNum == 4)
                        {
                            // For a BGRA image, BGR is rebuilt by merging the first three channels
                            // and leaving alpha out.
                            return CreateMergeImage(new Dictionary<ColorType,IImage>()
                            {
                                {ColorType.B,colorImageList[0]},
                                {ColorType.G,colorImageList[1]},
                                {ColorType.R,colorImageList[2]}
                            });
                        }
                        throw new NotImplementedException();
                    // Colours other than B, G, R and BGR, such as A, reach this branch.
                    default:
                        throw new NotImplementedException();
                }
            }
            finally
            {
                foreach (var colorImage in colorImageList)
                {
                    colorImage.Dispose();
                }
            }
        }
        
        public override IImage CreateEqualizeHistGrayImage()
        {
            // The equalization runs on a grayscale copy, so the result always has one channel.
            var imageGray = CreateGrayscaledImage();
            OpenCvImage tempImage = null;
            OpenCvImage openCvImageGray = null;
            Mat destMat = null;
            Mat grayMat = null;
            try
            {
                openCvImageGray = imageGray as OpenCvImage;
                if (openCvImageGray == null)
                {
                    // A grayscale image from another implementation is brought into OpenCV by
                    // encoding it as JPEG and decoding it again.
                    openCvImageGray = new OpenCvImage(imageGray.ToBytes(".jpg"));
                    tempImage = openCvImageGray;
                }
                destMat = openCvImageGray.mat;
                grayMat = destMat;
                // EqualizeHist returns a new Mat, and only that Mat is passed on to the returned
                // image.
                destMat = grayMat.EqualizeHist();
                return new OpenCvImage(destMat);
            }
            catch (Exception e)
            {
                Logger.Logger.Error("创建直方图均值化图像失败", e);
                // On failure the partly built result is released before rethrowing, because no
                // image owns it yet.
                destMat?.Dispose();
                throw;
            }
            finally
            {
                // The grayscale intermediate is disposed here on success and on failure; only the
                // equalized Mat outlives the call.
                openCvImageGray?.Dispose();
                tempImage?.Dispose();
                grayMat?.Dispose();
            }
        }

        public override IImage CreateEqualizeHistImage()
        {
            Mat destImage = new Mat();
            Mat[] mats = null;
            try
            {
                // Colour images are equalized channel by channel and merged again, so each of B,
                // G, R (and A) gets its own histogram stretch.
                switch (ChannelNum)
                {
                    case 1:
                        destImage = mat.EqualizeHist();
                        break;
                    case 3:
                    case 4:
                        mats = mat.Split();
                        foreach (var matItem in mats)
                        {
                            // Equalizes in place inside the split channel Mats, which are disposed
                            // in the finally block after Merge has combined them.
                            Cv.EqualizeHist(matItem, matItem);
                        }

                        Cv.Merge(mats, destImage);
                        break;
                }
                return new OpenCvImage(destImage);
            }
            catch (Exception e)
            {
                Logger.Logger.Error("创建直方图均值化图像失败", e);
                destImage?.Dispose();
                throw;
            }
            finally
            {
                if (mats != null)
                {
                    foreach (var matItem in mats)
                    {
                        matItem?.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Same per-channel equalization as CreateEqualizeHistImage, but the result replaces this
        /// image's own Mat.
        /// </summary>
        public override void EqualizeHistImage()
        {
            Mat des = new Mat();
            Mat[] mats = null;
            Mat destImage = null;
            try
            {
                switch (ChannelNum)
                {
                    case 1:
                        des = mat.EqualizeHist();
                        break;
                    case 3:
                    case 4:
                        mats = mat.Split();
                        foreach (var channelMat in mats)
                        {
                            Cv.EqualizeHist(channelMat, channelMat);
                        }

                        Cv.Merge(mats, des);
                        break;
                }

                // The old Mat is recorded for disposal only after the new one is ready; on an
                // exception destImage stays null, so the original data is kept.
                destImage = mat;
                // From here on this image reads the equalized Mat, and the finally block releases
                // the old one.
                mat = des;
            }
            catch (Exception e)
            {
                Logger.Logger.Error("图像直方图均值化失败", e);
                des?.Dispose();
                throw;
            }
            finally
            {
                if (mats != null)
                {
                    foreach (var channelMat in mats)
                    {
                        channelMat?.Dispose();
                    }
                }

                destImage?.Dispose();
            }
        }

        public override IImage CreateFlipImage(FlipMode flipMode)
        {
            try
            {
                // OpenCV's X flip mirrors top to bottom, Y mirrors left to right and XY does both;
                // mode values not listed below keep the X default.
                OpenCvFlipMode mode = OpenCvFlipMode.X;
                switch (flipMode)
                {
                    case FlipMode.T:
                        mode = OpenCvFlipMode.X;
                        break;
                    case FlipMode.H:
                        mode = OpenCvFlipMode.Y;
                        break;
                    case FlipMode.TH:
                        mode = OpenCvFlipMode.XY;
                        break;
                    case FlipMode.N:
                        // N means no flip, so an unchanged copy is returned.
                        return Clone();
                }

                return new OpenCvImage(mat.Flip(mode));
            }
            catch (Exception e)
            {
                Logger.Logger.Error("创建翻转图像失败", e);
                throw;
            }
        }
        
        /// <summary>
        /// 绘制矩形
        /// </summary>
        /// <param name="x">X坐标</param>
        /// <param name="y">Y坐标</param>
        /// <param name="width">为宽度</param>
        /// <param name="height">为高度</param>
        /// <param name="color">色彩</param>
        /// <param name="thickness">线宽</param>
        /// <param name="margin">向外扩张的大小，单位像素</param>
        /// <param name="fill">是否填充</param>
        public override void DrawRect(int x, int y, int width, int height, Color color, int thickness, int margin = 0,bool fill = false)
        {
            // 向外扩张
            int _x = x;
            // With margin 5, a box at (10, 20) sized 30 x 40 grows to (5, 15) sized 40 x 50; a
            // negative margin shrinks it.
            int _y = y;
            int _width = width;
            int _height = height;
            if (margin != 0)
            {
                _x = x - margin;
                _y = y - margin;
                _width = width + margin*2;
                _height = height + margin*2;
            }

            if (fill)
            {
                // OpenCV treats a thickness of -1 as a filled rectangle.
                thickness = -1;
            }
            
            if (ChannelNum == 1)
            {
                // A single-channel image gets the largest of the four colour components as its
                // gray value: Color.FromArgb(128, 10, 200, 50) draws 200.
                mat.Rectangle(new Rect(_x, _y, _width, _height),
                    Math.Max(color.A,Math.Max(color.R, Math.Max(color.B,color.G))), thickness, LineTypes.Link8);
                return;
            }

            if (ChannelNum == 3)
            {
                // Scalar components are given in B, G, R order to match OpenCV's channel layout.
                mat.Rectangle(new Rect(_x, _y, _width, _height),
                    new Scalar(color.B, color.G, color.R), thickness, LineTypes.Link8);    
                return;
            }
            

            if (ChannelNum == 4)
            {
                // Images with a channel count other than 1, 3 or 4 are left untouched.
                mat.Rectangle(new Rect(_x, _y, _width, _height),
                    new Scalar(color.B, color.G, color.R,color.A), thickness, LineTypes.Link8);
            }
        }

        public override void DrawRect(Rectangle rectangle, Color color, int thickness, int margin = 0,bool fill = false)
        {
            // Unpacks the System.Drawing rectangle and passes it on with the same margin and fill
            // rules.
            DrawRect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, color, thickness, margin, fill);
        }


        public override IImage CreateZeroedImage()
        {
            // Same size and the same Mat type, so depth and channel count match this image.
            return new OpenCvImage((Mat) Mat.Zeros(mat.Size(), mat.Type()));
        }

        public override IImage CreateZeroedImage(int channels)
        {
            // Keeps this image's depth and only changes the channel count: an 8-bit 3-channel
            // image with channels = 1 gives CV_8UC1.
            return new OpenCvImage((Mat) Mat.Zeros(mat.Size(),
                MatType.MakeType(mat.Depth(), channels)));
        }

        /// <summary>
        /// Always 8-bit; a channel count outside 1 to 4 returns null instead of throwing.
        /// </summary>
        public static IImage CreateZeroedImage(System.Drawing.Size size, int chanel)
        {
            switch (chanel)
            {
                case 1:
                    return new OpenCvImage((Mat) (Mat.Zeros(new OpenCvSharp.Size(size.Width, size.Height),
                        MatType.CV_8UC1)));
                case 2:
                    return new OpenCvImage((Mat) (Mat.Zeros(new OpenCvSharp.Size(size.Width, size.Height),
                        MatType.CV_8UC2)));
                case 3:
                    return new OpenCvImage((Mat) (Mat.Zeros(new OpenCvSharp.Size(size.Width, size.Height),
                        MatType.CV_8UC3)));
                case 4:
                    return new OpenCvImage((Mat) (Mat.Zeros(new OpenCvSharp.Size(size.Width, size.Height),
                        MatType.CV_8UC4)));
                default:
                    return null;
            }
        }


        /// <summary>
        /// Replaces every channel with an image built from that channel's mean and merges them back
        /// in B, G, R, A order by channel index.
        /// </summary>
        public override IImage CreateMeanImage()
        {
            IList<IImage> imageSplitList = null;
            IDictionary<ColorType, IImage> images = null;
            try
            {
                imageSplitList = Split();
                images = new Dictionary<ColorType, IImage>();
                int i = 0;
                foreach (var imageSplit in imageSplitList)
                {
                    ColorType color = ColorType.B;
                    if (i == 0)
                    {
                        color = ColorType.B;
                    }
                    else if (i == 1)
                    {
                        color = ColorType.G;
                    }
                    else if (i == 2)
                    {
                        color = ColorType.R;
                    }
                    else if (i == 3)
                    {
                        color = ColorType.A;
                    }
                    // A 2-channel image maps to B and G only, and a fifth channel would reuse B as
                    // the key, which Dictionary.Add rejects.
                    images.Add(color, imageSplit.CreateGrayMeanImage());
                    i++;
                }

                return CreateMergeImage(images);
            }
            finally
            {
                // Both the split channels and the per-channel mean images are temporary; the
                // merged result is what the caller receives.
                if (imageSplitList != null)
                {
                    foreach (var imageSplit in imageSplitList)
                    {
                        imageSplit.Dispose();
                    }
                }
                foreach (var colorPixel in images)
                {
                    colorPixel.Value.Dispose();
                }
            }
        }

        public override IImage CreateGrayMeanImage()
        {
            // The channel mean becomes a plain image of this image's width and height.
            var mean = Mean();
            return CreateGrayRectangle(Width, Height, mean);
        }

        public static IImage CreateMeanImage(IReadOnlyDictionary<string, IReadOnlyList<IBoundingBox>> imagesFilePath)
        {
            OpenCvImage meanImageTemp = null;
            try
            {
                // A null or empty map returns null rather than an image.
                if (imagesFilePath == null || !imagesFilePath.Any())
                {
                    return null;
                }

                // Each bounding box counts as one sample, and an entry whose box list is null or
                // empty counts once, as the whole image. The n-th sample goes in with weight 1 / n,
                // so with files with 3 boxes and 1 box plus one file with no boxes each of the 5
                // samples weighs 0.2 in the mean.
                var added = 1;
                bool isFirst = true;
                var imageFilePath1 = imagesFilePath.First();

                using (OpenCvImage image = new OpenCvImage(imageFilePath1.Key))
                {
                    if (imageFilePath1.Value != null && imageFilePath1.Value.Any())
                    {
                        IBoundingBox vec = imageFilePath1.Value[0];
                        // The accumulator takes its size from the first box of the first file and
                        // its channel count from that image, starting at all zeros.
                        meanImageTemp = CreateZeroedImage(new System.Drawing.Size(vec.Width, vec.Height), image.ChannelNum) as OpenCvImage;

                        foreach (var vecMat in imageFilePath1.Value)
                        {
                            // Each box is cut out of the loaded image with CropRotatedRect, so
                            // rotated boxes give upright crops.
                            using (var subImage = image.CropRotatedRect(vecMat))
                            {
                                if (meanImageTemp.Width == subImage.Width && meanImageTemp.Height == subImage.Height &&
                                    meanImageTemp.ChannelNum == subImage.ChannelNum)
                                {
                                    // The first sample goes in with weight 1.0 and leaves added at
                                    // 1, so the second sample gets 1 / 2 and the third 1 / 3.
                                    if (isFirst)
                                    {
                                        meanImageTemp.AddWeighted(subImage, 1.0);
                                        isFirst = false;
                                    }
                                    else
                                    {
                                        meanImageTemp.AddWeighted(subImage, 1.0 / ++added);
                                    }
                                }
                                else
                                {
                                    // A crop whose size or channels differ from the accumulator is
                                    // first converted and resized to its shape by
                                    // CreateSameShapeImage.
                                    using (var tempVec = meanImageTemp.CreateSameShapeImage(subImage) as OpenCvImage)
                                    {
                                        if (isFirst)
                                        {
                                            meanImageTemp.AddWeighted(tempVec, 1.0);
                                            isFirst = false;
                                        }
                                        else
                                        {
                                            meanImageTemp.AddWeighted(tempVec, 1.0 / ++added);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A first entry without boxes makes the accumulator as large as the whole
                        // first image, and every later sample is resized to that size.
                        meanImageTemp = image.CreateZeroedImage() as OpenCvImage;
                        meanImageTemp.AddWeighted(image, 1.0);
                    }
                }

                // The remaining entries use the same rules; isFirst is not needed here because at
                // least one sample is already in the accumulator.
                foreach (var filePath in imagesFilePath.Skip(1))
                {
                    using (OpenCvImage image = new OpenCvImage(filePath.Key))
                    {
                        if (filePath.Value != null && filePath.Value.Any())
                        {
                            foreach (var vecMat in filePath.Value)
                            {
                                using (var subImage = image.CropRotatedRect(vecMat))
                                {
                                    if (meanImageTemp.Width == subImage.Width && meanImageTemp.Height == subImage.Height &&
                                        meanImageTemp.ChannelNum == subImage.ChannelNum)
                                    {
                                        meanImageTemp.AddWeighted(subImage, 1.0 / ++added);
                                    }
                                    else
                                    {
                                        using (var tempVec = meanImageTemp.CreateSameShapeImage(subImage) as OpenCvImage)
                                        {
                                            meanImageTemp.AddWeighted(tempVec, 1.0 / ++added);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An entry without boxes adds the whole image as one sample.
                            if (meanImageTemp.Width == image.Width && meanImageTemp.Height == image.Height &&
                                meanImageTemp.ChannelNum == image.ChannelNum)
                            {
                                meanImageTemp.AddWeighted(image, 1.0 / ++added);
                            }
                            else
                            {
                                using (var tempVec = meanImageTemp.CreateSameShapeImage(image) as OpenCvImage)
                                {
                                    meanImageTemp.AddWeighted(tempVec, 1.0 / ++added);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Logger.Error("创建平均图像失败", e);
                // The partly built accumulator is released before rethrowing, so a failed call
                // leaves no image behind.
                meanImageTemp?.Dispose();
                throw;
            }

            return meanImageTemp;
        }

        public override IImage CreateAlignmentImage(IImage masterImage)
        {
            if (masterImage == null)
            {
                throw new ArgumentNullException(nameof(masterImage));
            }

            try
            {
                // Finds how far this image is shifted and rotated relative to the master; the
                // result is then used to paste this image back into place.
                var offsetRotation = CalculateOffsetRotation(masterImage, true);

                // The pasted output lands on a zeroed canvas with this image's size and type, so
                // uncovered areas stay black.
                var result = this.CreateZeroedImage();
                result.PasteRotatedImage(this, 0, 0, offsetRotation);

                return result;
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Returns a copy of targetImage converted to this image's channel count and size. For
        /// example, with this image 3-channel 100 x 50 and the target 1-channel 200 x 100, it calls
        /// CreateColorImage(false) and then Resize(100, 50).
        /// </summary>
        public override IImage CreateSameShapeImage(IImage targetImage)
        {
            if (targetImage == null)
            {
                throw new ArgumentNullException(nameof(targetImage));
            }
            
            IImage result;
            if (ChannelNum == targetImage.ChannelNum)
            {
                // Equal channel counts need no conversion, only a clone so the target itself is
                // not changed.
                result = targetImage.Clone();
            }
            else
            {
                if (ChannelNum == 1)
                {
                    result = targetImage.CreateGrayscaledImage();
                }
                else if(ChannelNum == 3)
                {
                    result = targetImage.CreateColorImage(false);
                }
                else
                {
                    result = targetImage.CreateColorImage(true);
                }
            }

            // The resize works on the converted copy, so the target keeps its size.
            if (Width != targetImage.Width || Height != targetImage.Height)
            {
                result.Resize(Width, Height);
            }
            
            return result;
        }
        
    }
}
