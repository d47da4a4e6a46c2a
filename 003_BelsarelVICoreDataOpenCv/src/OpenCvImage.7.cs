/*
 * Wraps an OpenCvSharp Mat as an Image and builds it from files, encoded bytes, raw pixel buffers,
 * unmanaged memory or a Bitmap. Most operations return a new OpenCvImage around a new Mat, while
 * EqualizeHistImage and DrawRect change the held Mat in place. Several operations log a failure
 * through LogManager and then rethrow it. The static CreateMeanImage loads many files and
 * accumulates crops or whole images into one canvas by a running weight. It relies on
 * CreateSameShapeImage to bring any part whose size or channel count differs from the canvas to
 * the canvas shape first.
 */
using Belsarel.VI.Core.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Belsarel.VI.Core.Data.OpenCv
{
    public partial class OpenCvImage : Image
    {
        #region Constructors

        public OpenCvImage(string filePath)
        {
            // The file is read into memory and decoded with ImDecode rather than opened by path.
            // ImreadModes.Color always yields a 3-channel 8-bit image, even from a gray or alpha
            // source.
            this.mat = OpenCvSharp.Cv2.ImDecode(File.ReadAllBytes(filePath), OpenCvSharp.ImreadModes.Color);
        }

        /// <summary>
        /// When unchanged is true, the stored channel count and bit depth are kept, for example an
        /// alpha channel or 16-bit samples. Otherwise the image is decoded the same way as the
        /// one-argument constructor.
        /// </summary>
        public OpenCvImage(string filePath, bool unchanged)
        {
            this.mat = OpenCvSharp.Cv2.ImDecode(File.ReadAllBytes(filePath),
                unchanged ? OpenCvSharp.ImreadModes.Unchanged : OpenCvSharp.ImreadModes.Color);
        }

        public OpenCvImage(byte[] imageBytes)
        {
            // Decodes an encoded image held in memory, such as PNG or JPEG bytes, into 3-channel
            // 8-bit color.
            this.mat = OpenCvSharp.Cv2.ImDecode(imageBytes, OpenCvSharp.ImreadModes.Color);
        }

        public OpenCvImage(byte[] imageBytes, bool unchanged)
        {
            // The condition is written negated, but the mapping is the same as the file
            // constructor: unchanged keeps the stored layout and false forces Color.
            this.mat = OpenCvSharp.Cv2.ImDecode(imageBytes,
                !unchanged ? OpenCvSharp.ImreadModes.Color : OpenCvSharp.ImreadModes.Unchanged);
        }

        public OpenCvImage(int h, int w, int c, byte[] bitmapBytes)
        {
            // Builds the Mat from raw 8-bit pixels in row-major order, h rows by w columns.
            // MatTypeFromChannels accepts only c of 1, 3 or 4 and throws for any other value.
            this.mat = OpenCvSharp.Mat.FromPixelData(h, w, MatTypeFromChannels(c), bitmapBytes);
        }

        public OpenCvImage(int h, int w, int channels, int depth, byte[] bitmapBytes)
        {
            this.mat = OpenCvSharp.Mat.FromPixelData(h, w, MatTypeFromChannelsAndDepth(channels, depth), bitmapBytes);
        }

        /// <summary>
        /// matDepth is a byte count per sample: 1 maps to 8-bit unsigned, 2 to 16-bit unsigned and
        /// 4 to 32-bit float. A channel count of 3 or 1 picks C3 or C1, and every other count falls
        /// through to C4, so channels 2 with depth 1 gives CV_8UC4. Any other depth throws
        /// ArgumentException.
        /// </summary>
        private static OpenCvSharp.MatType MatTypeFromChannelsAndDepth(int ctyoeChannel, int matDepth)
        {
            switch (matDepth)
            {
                case 1:
                    return ctyoeChannel == 3
                        ? OpenCvSharp.MatType.CV_8UC3
                        : ctyoeChannel == 1 ? OpenCvSharp.MatType.CV_8UC1 : OpenCvSharp.MatType.CV_8UC4;
                case 2:
                    return ctyoeChannel == 3
                        ? OpenCvSharp.MatType.CV_16UC3
                        : ctyoeChannel == 1 ? OpenCvSharp.MatType.CV_16UC1 : OpenCvSharp.MatType.CV_16UC4;
                case 4:
                    return ctyoeChannel == 3
                        ? OpenCvSharp.MatType.CV_32FC3
                        : ctyoeChannel == 1 ? OpenCvSharp.MatType.CV_32FC1 : OpenCvSharp.MatType.CV_32FC4;
                default:
                    throw new ArgumentException($"不支持转换为的c#type通道数{ctyoeChannel}和cpptype位深{matDepth}");
            }
        }

        public OpenCvImage(int h, int w, int c)
        {
            // Creates a zero-filled 8-bit image of the given size. The cast is needed because
            // Mat.Zeros returns an expression that is turned into a Mat here.
            this.mat = (OpenCvSharp.Mat)OpenCvSharp.Mat.Zeros(h, w, MatTypeFromChannels(c));
        }

        public OpenCvImage(IntPtr unmanagedData, int channelNum, int width, int height, int channelDepth)
        {
            // channelDepth is in bits, and the shift by 3 turns it into bytes. For example, 3
            // channels at 640x480 and 8 bits gives 3*640*480*1 = 921600 bytes, while a 16-bit
            // depth doubles that.
            var managedData = new byte[channelNum * width * height * (channelDepth >> 3)];
            // Marshal.Copy copies the pixels out of unmanaged memory into a managed array, so the
            // Mat is built from managed data rather than from the raw pointer.
            System.Runtime.InteropServices.Marshal.Copy(unmanagedData, managedData, 0, managedData.Length);
            this.mat = OpenCvSharp.Mat.FromPixelData(height, width, GetMatType(channelNum, channelDepth),
                managedData);
        }

        internal OpenCvImage(OpenCvSharp.Mat mat)
        {
            // Stores the given Mat by reference without copying. Split, ExtractChannel and the
            // other operations use this to hand back new Mats that are already wrapped.
            this.mat = mat;
        }

        public OpenCvImage(Bitmap bitmap)
        {
            // BitmapConverter from OpenCvSharp.Extensions turns the GDI+ Bitmap into a Mat.
            this.mat = OpenCvSharp.Extensions.BitmapConverter.ToMat(bitmap);
        }

        /// <summary>
        /// Maps a channel count to its 8-bit Mat type. Only 1, 3 and 4 are accepted, and any other
        /// count throws ArgumentOutOfRangeException.
        /// </summary>
        private static OpenCvSharp.MatType MatTypeFromChannels(int ctyoeChannels)
        {
            switch (ctyoeChannels)
            {
                case 1:
                    return OpenCvSharp.MatType.CV_8UC1;
                case 3:
                    return OpenCvSharp.MatType.CV_8UC3;
                case 4:
                    return OpenCvSharp.MatType.CV_8UC4;
                default:
                    throw new ArgumentOutOfRangeException("c#位深度传入错误");
            }
        }


        /// <summary>
        /// The file is decoded in Color mode, so the image normally arrives with three channels. It
        /// is then converted in place by GrayscaledImage before being returned, which makes the
        /// result single-channel.
        /// </summary>
        public static OpenCvImage LoadScoreMap(string filePath)
        {
            var img = new OpenCvImage(filePath);
            if (img.ChannelNum != 1)
            {
                img.GrayscaledImage();
            }

            return img;
        }

        #endregion

        #region Image member

        /// <summary>
        /// 通道数
        /// </summary>
        public override int ChannelNum => this.mat.Channels();

        /// <summary>
        /// 图像宽
        /// </summary>
        public override int Width => this.mat.Width;

        /// <summary>
        /// 图像高
        /// </summary>
        public override int Height => this.mat.Height;

        /// <summary>
        /// Pointer to the Mat's pixel buffer. It belongs to the Mat and must not be used after the
        /// Mat is replaced or disposed.
        /// </summary>
        public override IntPtr Data => this.mat.Data;

        /// <summary>
        /// Total pixel count times bytes per pixel. A 100x50 CV_8UC3 image gives 5000 * 3 = 15000.
        /// The count is cast to int before the multiplication.
        /// </summary>
        public override Int32 DataSize => (int)this.mat.Total() * this.mat.ElemSize();

        /// <summary>
        /// Bytes in one channel sample, for example 1 for 8-bit and 4 for 32-bit float.
        /// </summary>
        public override Int32 ElemSize1 => this.mat.ElemSize1();

        /// <summary>
        /// 图像是否合法
        /// </summary>
        public override bool IsValid => this.mat != null;

        /// <summary>
        /// Each channel comes back as its own single-channel OpenCvImage, in the Mat's channel
        /// order. The caller owns the returned images and must dispose them.
        /// </summary>
        public override IList<IImage> Split()
        {
            return this.mat.Split().Select(item => new OpenCvImage(item)).Cast<IImage>().ToList();
        }

        /// <summary>
        /// 根据color参数返回对应某一单通道
        /// <para> color只能为blue,green,red三个通道</para>
        /// </summary>
        public override IImage CreateSplitImage(ColorType color)
        {
            // The first switch screens out cases by channel count. A 1-channel image answers only
            // Gray, with a clone, and throws for any other color. A 3-channel image throws for
            // Unknown.
            switch (this.ChannelNum)
            {
                case 1:
                    if (color == ColorType.Gray)
                    {
                        return Clone();
                    }

                    throw new ArgumentOutOfRangeException("本图像通道既不是单通道也不是三通道, 无法提取通道");
                case 3:
                    if (color == ColorType.Unknown)
                    {
                        throw new ArgumentOutOfRangeException("本图像通道既不是单通道也不是三通道, 无法提取通道");
                    }

                    break;
            }

            // Gray is rejected for every multi-channel image. All returns a clone for 3 channels
            // and otherwise falls through to the 4-channel merge below.
            switch (color)
            {
                case ColorType.Gray:
                    throw new ArgumentOutOfRangeException("本图像通道既不是单通道也不是三通道, 无法提取通道");
                case ColorType.All:
                    if (this.ChannelNum == 3)
                    {
                        return Clone();
                    }
                    break;
            }

            // Channel indices 0, 1 and 2 follow OpenCV's BGR order, so Blue is index 0 and Red is
            // index 2.
            if (color == ColorType.Blue)
            {
                return new OpenCvImage(this.mat.ExtractChannel(0));
            }

            if (color == ColorType.Green)
            {
                return new OpenCvImage(this.mat.ExtractChannel(1));
            }

            if (color == ColorType.Red)
            {
                return new OpenCvImage(this.mat.ExtractChannel(2));
            }

            if (color == ColorType.All)
            {
                // All is served only for 4-channel images. Any other channel count that reaches
                // this point throws NotImplementedException.
                if (ChannelNum != 4)
                {
                    throw new NotImplementedException();
                }

                IList<IImage> splitImages = null;
                try
                {
                    splitImages = this.Split();
                    // Only the first three parts are merged, so the fourth part, which would be
                    // alpha in BGRA, is left out of the result.
                    var resultImg = CreateMergeImage(new Dictionary<ColorType, IImage>
                    {
                        { ColorType.Blue, splitImages[0] },
                        { ColorType.Green, splitImages[1] },
                        { ColorType.Red, splitImages[2] }
                    });
                    return resultImg;
                }
                finally
                {
                    // Every split part is disposed, including the unused fourth one, whether the
                    // merge succeeded or threw.
                    if (splitImages != null && splitImages.Any())
                    {
                        foreach (var img in splitImages)
                        {
                            img.Dispose();
                        }
                    }
                }
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// 返回一张直方均衡化后的灰度图
        /// </summary>
        public override IImage CreateEqualizeHistGrayImage()
        {
            try
            {
                // A single-channel image is equalized directly. A multi-channel image first goes
                // through a temporary gray copy, which is disposed when the using block ends,
                // after its equalized result has been taken.
                if (this.ChannelNum == 1)
                {
                    return new OpenCvImage(this.mat.EqualizeHist());
                }

                using (var grayImg =
                    (OpenCvImage)this.CreateGrayscaledImage())
                {
                    return new OpenCvImage(grayImg.mat.EqualizeHist());
                }
            }
            catch (Exception e)
            {
                // The failure is logged and then rethrown unchanged, so callers still see the
                // original exception.
                LogManager.Logger.Error("自定义灰度", e);
                throw;
            }
        }

        /// <summary>
        /// 返回一张直方图均衡化之后的图像
        /// </summary>
        public override IImage CreateEqualizeHistImage()
        {
            OpenCvSharp.Mat eqImg = new OpenCvSharp.Mat();
            OpenCvSharp.Mat[] splitImgs = null;
            try
            {
                switch (this.ChannelNum)
                {
                    case 1:
                        eqImg = this.mat.EqualizeHist();
                        break;
                    case 3:
                    case 4:
                        // For 3 or 4 channels, each channel is equalized on its own, alpha
                        // included, and the channels are then merged back. The colors therefore
                        // shift, because each channel is stretched separately.
                        splitImgs = this.mat.Split();
                        foreach (var splitImg in splitImgs)
                        {
                            OpenCvSharp.Cv2.EqualizeHist(splitImg, splitImg);
                        }

                        OpenCvSharp.Cv2.Merge(splitImgs, eqImg);
                        break;
                }

                return new OpenCvImage(eqImg);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("彩色图像直方均衡", e);
                // On failure the partly built result is disposed and the exception is rethrown.
                // The split channel Mats are always released by the finally block.
                eqImg?.Dispose();
                throw;
            }
            finally
            {
                if (splitImgs != null)
                {
                    foreach (var img in splitImgs)
                    {
                        img?.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// 原图像进行直方图均衡化
        /// </summary>
        public override void EqualizeHistImage()
        {
            // Works like CreateEqualizeHistImage but replaces this image's Mat with the equalized
            // one.
            OpenCvSharp.Mat eqImg = new OpenCvSharp.Mat();
            OpenCvSharp.Mat[] splitImgs = null;
            OpenCvSharp.Mat tempImg = null;
            try
            {
                switch (this.ChannelNum)
                {
                    case 1:
                        eqImg = this.mat.EqualizeHist();
                        break;
                    case 3:
                    case 4:
                        splitImgs = this.mat.Split();
                        foreach (var splitImg in splitImgs)
                        {
                            OpenCvSharp.Cv2.EqualizeHist(splitImg, splitImg);
                        }

                        OpenCvSharp.Cv2.Merge(splitImgs, eqImg);
                        break;
                }

                // The old Mat is saved in tempImg only after all the equalization has succeeded.
                // The finally block disposes it, so if an exception happens earlier, tempImg stays
                // null and the original Mat is kept untouched.
                tempImg = this.mat;
                this.mat = eqImg;
                return;
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("彩色图像直方均衡化", e);
                eqImg?.Dispose();
                throw;
            }
            finally
            {
                if (splitImgs != null)
                {
                    foreach (var img in splitImgs)
                    {
                        img?.Dispose();
                    }
                }

                tempImg?.Dispose();
            }
        }

        public override IImage CreateFlipImage(FlipMode flipMode)
        {
            try
            {
                // The mapping is this: Horizontal mirrors left to right around the y-axis
                // (FlipMode.Y), Vertical mirrors top to bottom (FlipMode.X), and Both flips around
                // both axes.
                OpenCvSharp.FlipMode flipMode2 = default(OpenCvSharp.FlipMode);
                switch (flipMode)
                {
                    case FlipMode.Horizontal:
                        flipMode2 = OpenCvSharp.FlipMode.Y;
                        break;
                    case FlipMode.Vertical:
                        flipMode2 = OpenCvSharp.FlipMode.X;
                        break;
                    case FlipMode.Both:
                        flipMode2 = OpenCvSharp.FlipMode.XY;
                        break;
                    case FlipMode.None:
                        // No flip still returns a separate copy, so the caller always owns an
                        // independent image.
                        return this.Clone();
                }

                return new OpenCvImage(this.mat.Flip(flipMode2));
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("图像翻转失败", e);
                throw;
            }
        }

        public override void DrawRect(int x, int y, int width, int height, Color color, int thickness, int margin = 0
            , bool fill = false)
        {
            var nX = x;
            var nY = y;
            var nWidth = width;
            var nHeigth = height;
            // The margin grows the rectangle by the same amount on every side. For example, x=10,
            // y=20, w=30, h=40 with margin 5 becomes (5, 15, 40, 50).
            if (margin != 0)
            {
                nX = x - margin;
                nY = y - margin;
                nWidth = width + margin * 2;
                nHeigth = height + margin * 2;
            }

            if (fill)
            {
                // A thickness of -1 tells OpenCV to fill the rectangle instead of drawing its
                // outline.
                thickness = -1;
            }

            // Drawing happens in place on the held Mat. The color is passed as B, G, R (and A for
            // 4 channels) to match OpenCV's channel order. A 1-channel image takes its scalar from
            // DrawingScalar. Other channel counts draw nothing.
            switch (this.ChannelNum)
            {
                case 1:
                    this.mat.Rectangle(new OpenCvSharp.Rect(nX, nY, nWidth, nHeigth), DrawingScalar(color), thickness);
                    break;
                case 3:
                    this.mat.Rectangle(new OpenCvSharp.Rect(nX, nY, nWidth, nHeigth), new OpenCvSharp.Scalar(color.B, color.G, color.R), thickness);
                    break;
                case 4:
                    this.mat.Rectangle(new OpenCvSharp.Rect(nX, nY, nWidth, nHeigth), new OpenCvSharp.Scalar(color.B, color.G, color.R, color.A), thickness);
                    break;
            }
        }

        public override void DrawRect(Rectangle rectangle, Color color, int thickness, int margin = 0, bool fill = false)
        {
            // Unpacks the Rectangle and forwards it to the coordinate overload with the same
            // margin and fill rules.
            this.DrawRect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, color, thickness, margin, fill);
        }

        public override IImage CreateZeroedImage()
        {
            // The result has the same size and full Mat type, depth and channels, as this image,
            // with every pixel zero.
            return new OpenCvImage((OpenCvSharp.Mat)OpenCvSharp.Mat.Zeros(this.mat.Size(), this.mat.Type()));
        }

        public override IImage CreateZeroedImage(int channels)
        {
            // Keeps this image's depth but uses the requested channel count. For example, a
            // CV_16UC3 image with channels 1 gives a zeroed CV_16UC1 image.
            return new OpenCvImage((OpenCvSharp.Mat)OpenCvSharp.Mat.Zeros(this.mat.Size(),
                OpenCvSharp.MatType.MakeType(this.mat.Depth(), channels)));
        }

        /// <summary>
        /// The static form always builds 8-bit images, and any channel count other than 1, 3 or 4
        /// throws.
        /// </summary>
        public static IImage CreateZeroedImage(Size size, int chanel)
        {
            return new OpenCvImage((OpenCvSharp.Mat)OpenCvSharp.Mat.Zeros(new OpenCvSharp.Size(size.Width, size.Height),
                MatTypeFromChannels(chanel)));
        }

        public override IImage CreateMeanImage()
        {
            IDictionary<ColorType, IImage> grayMeanImages = null;
            IList<IImage> splitImages = null;
            try
            {
                splitImages = this.Split();
                grayMeanImages = new Dictionary<ColorType, IImage>();
                var s = 0;
                foreach (var img in splitImages)
                {
                    // Indices 0 to 3 map to Blue, Green, Red and Alpha. c starts as Blue, so any
                    // later index maps to Blue again and Dictionary.Add throws on the duplicate
                    // key.
                    var c = ColorType.Blue;
                    switch (s)
                    {
                        case 0: c = ColorType.Blue;
                            break;
                        case 1:
                            c = ColorType.Green;
                            break;
                        case 2:
                            c = ColorType.Red;
                            break;
                        case 3:
                            c = ColorType.Alpha;
                            break;
                    }

                    // Each channel is replaced by the image that CreateGrayMeanImage builds from
                    // it. The per-channel images are then merged back into one image.
                    grayMeanImages.Add(c, img.CreateGrayMeanImage());
                    s = s + 1;
                }

                var resultImg = CreateMergeImage(grayMeanImages);

                return resultImg;
            }
            finally
            {
                // Both the split channels and the per-channel mean images are disposed whether or
                // not the merge succeeded. Only the merged result goes back to the caller.
                if (splitImages != null)
                {
                    foreach (var img in splitImages)
                    {
                        img.Dispose();
                    }
                }

                if (grayMeanImages != null)
                {
                    foreach (var kv in grayMeanImages)
                    {
                        kv.Value.Dispose();
                    }
                }
            }
        }

        public override IImage CreateGrayMeanImage()
        {
            // Passes the result of Mean(null) and this image's width and height to
            // CreateGrayRectangle.
            var mean = this.Mean(null);
            return CreateGrayRectangle(this.Width, this.Height, mean);
        }

        /// <summary>
        /// 从一组图像路径中创建平均图像
        /// </summary>
        /// <param name="imagesFilePath">字典, key为图像路径文件, value为这个图像里面的裁剪矩型区域, value为空表示整张图都要</param>
        public static IImage CreateMeanImage(IReadOnlyDictionary<string, IReadOnlyList<IBoundingBox>> imagesFilePath)
        {
            // A null or empty dictionary returns null rather than throwing, so callers must check
            // for null.
            if (imagesFilePath == null || !imagesFilePath.Any())
            {
                return null;
            }

            OpenCvImage addImage = null;
            try
            {
                // Each crop, or each whole image when its box list is null or empty, counts as one
                // part. The n-th part is blended in at weight 1/n, so 3 crops from one file plus 1
                // whole file give 4 parts and a weight of 0.25 each in the result.
                var addedParts = 1;
                // bFirst marks that the canvas still holds only zeros. It is cleared after the
                // first crop is added at weight 1.
                bool bFirst = true;
                var item2 = imagesFilePath.First();
                using (var img = new OpenCvImage(item2.Key))
                {
                    if (item2.Value != null && item2.Value.Any())
                    {
                        var firstBoundingBox = item2.Value[0];
                        // The canvas takes its size from the first box of the first file and its
                        // channel count from that file. Later parts of any other shape are
                        // converted to this shape through CreateSameShapeImage before being added.
                        addImage = CreateZeroedImage(new Size(firstBoundingBox.Width, firstBoundingBox.Height), img.ChannelNum) as OpenCvImage;
                        foreach (var boundingBox in item2.Value)
                        {
                            using (var roiImg = img.CropRotatedRect(boundingBox))
                            {
                                if (addImage?.Width == roiImg.Width && addImage?.Height == roiImg.Height &&
                                    addImage.ChannelNum == roiImg.ChannelNum)
                                {
                                    // The first crop is added with weight 1 and every later one
                                    // at 1 over its number, so all parts weigh the same.
                                    if (bFirst)
                                    {
                                        addImage?.AddWeighted(roiImg, 1);
                                        bFirst = false;
                                    }
                                    else
                                    {
                                        addImage?.AddWeighted(roiImg, 1.0 / ++addedParts);
                                    }
                                }
                                else
                                {
                                    // A crop whose size or channel count differs from the canvas
                                    // is first converted to the canvas shape. The temporary copy
                                    // is disposed once it has been added.
                                    using (var targetImg = addImage?.CreateSameShapeImage(roiImg) as OpenCvImage)
                                    {
                                        if (bFirst)
                                        {
                                            addImage?.AddWeighted(targetImg, 1);
                                            bFirst = false;
                                        }
                                        else
                                        {
                                            addImage?.AddWeighted(targetImg, 1.0 / ++addedParts);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A whole first image gives the canvas its own size and type and is added
                        // at weight 1. bFirst is not needed here, because addedParts is already 1,
                        // so the next part goes in at 1/2.
                        addImage = img.CreateZeroedImage() as OpenCvImage;
                        addImage?.AddWeighted(img, 1);
                    }
                }

                // The first entry was handled above, so the loop starts at the second entry and
                // adds every part at 1 over its number.
                foreach (var item in imagesFilePath.Skip(1))
                {
                    // Each file is loaded in color, and the loaded image is disposed when its
                    // using block ends. Only the canvas lives beyond the loop.
                    using (var img = new OpenCvImage(item.Key))
                    {
                        if (item.Value != null && item.Value.Any())
                        {
                            foreach (var boundingBox in item.Value)
                            {
                                using (var roiImg = img.CropRotatedRect(boundingBox))
                                {
                                    if (addImage?.Width == roiImg.Width && addImage?.Height == roiImg.Height &&
                                        addImage.ChannelNum == roiImg.ChannelNum)
                                    {
                                        addImage?.AddWeighted(roiImg, 1.0 / ++addedParts);
                                    }
                                    else
                                    {
                                        using (var targetImg = addImage?.CreateSameShapeImage(roiImg) as OpenCvImage)
                                        {
                                            addImage?.AddWeighted(targetImg, 1.0 / ++addedParts);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (addImage?.Width == img.Width && addImage?.Height == img.Height &&
                                addImage.ChannelNum == img.ChannelNum)
                            {
                                addImage?.AddWeighted(img, 1.0 / ++addedParts);
                            }
                            else
                            {
                                using (var targetImg = addImage?.CreateSameShapeImage(img) as OpenCvImage)
                                {
                                    addImage?.AddWeighted(targetImg, 1.0 / ++addedParts);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On any failure the half-built canvas is disposed and the exception is rethrown.
                // On success the caller owns the returned image and must dispose it.
                LogManager.Logger.Error("计算平均图像失败", e);
                addImage?.Dispose();
                throw;
            }


            return addImage;
        }

        // ReSharper disable once IdentifierTypo
        public override IImage CreateAlignmentImage(IImage masterImage)
        {
            if (masterImage == null)
            {
                throw new ArgumentNullException("主图像不能为空");
            }

            try
            {
                // The rotation is found against the master image by CalculateOffsetRotation. This
                // image is then pasted at the origin of a zeroed image of the same size and type,
                // rotated by that angle.
                var rotAngle = this.CalculateOffsetRotation(masterImage, true);
                var newImg = this.CreateZeroedImage();
                newImg.PasteRotatedImage(this, 0, 0, rotAngle);
                return newImg;
            }
            catch
            {
                throw;
            }
        }

        // ReSharper disable once IdentifierTypo
        public override IImage CreateSameShapeImage(IImage targetImage)
        {
            if (targetImage == null)
            {
                throw new ArgumentNullException("被参考的图像不能为空");
            }

            IImage targetClone;
            // The result always comes from targetImage, never from this image. It is converted to
            // this image's channel count: 1 takes a grayscale copy, 3 takes
            // CreateColorImage(false), and any other count takes CreateColorImage(true).
            if (ChannelNum == targetImage.ChannelNum)
            {
                targetClone = targetImage.Clone();
            }
            else
            {
                switch (ChannelNum)
                {
                    case 1:
                        targetClone = targetImage.CreateGrayscaledImage();
                        break;
                    case 3:
                        targetClone = targetImage.CreateColorImage(false);
                        break;
                    default:
                        targetClone = targetImage.CreateColorImage(true);
                        break;
                }
            }

            // When the size differs, the copy is resized to this image's width and height with
            // linear interpolation. For example, a 1-channel 50x80 target matched against a
            // 3-channel 100x100 image is converted to color, then resized to 100x100.
            if (this.Width != targetImage.Width || this.Height != targetImage.Height)
            {
                targetClone.Resize(this.Width, this.Height, ResizeMode.Linear);
            }

            return targetClone;
        }
        #endregion

        /// <summary>
        /// The wrapped Mat that every member reads. EqualizeHistImage swaps it for a new one, so
        /// pointers taken from Data before that call no longer refer to this image's pixels.
        /// </summary>
        private OpenCvSharp.Mat mat;

        private bool disposed = false;
    }
}
