/*
 * Implements image operations on an OpenCV Mat held in the field mat: merging single-channel
 * images into one colour image, cloning, masked mean, neighbourhood filters, watershed
 * segmentation, brightness/contrast scaling, per-column profiles, cropping with zero padding, and
 * flood filling. The in-place filters swap mat for a newly computed Mat and release the old one
 * only when the swap happened. The Create*, Crop and Clone methods return new OpenCvImage objects
 * that the caller then owns. When another IImage is not an OpenCvImage, it is turned into one
 * through ToBytes and the byte-array constructor, and that temporary copy is disposed here.
 * Failures are logged through LogManager and rethrown.
 */
using Belsarel.VI.Core.Logging;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Belsarel.VI.Core.Data.OpenCv
{
    public partial class OpenCvImage : Image
    {
        /// <summary>
        /// Builds one 3-channel (B, G, R) or 4-channel (B, G, R, alpha) image from per-channel gray
        /// images keyed by ColorType. Whether the 4-channel form is used depends only on whether an
        /// ALPHA key is present. A missing B, G or R key gives a zero-filled channel of the common
        /// size, so passing only BGR_R yields an image that is red where that channel is nonzero
        /// and black elsewhere. Keys other than these four are ignored for merging but still take
        /// part in the size check.
        /// </summary>
        public static IImage CreateMergeImage(IDictionary<ColorType, IImage> grayImages)
        {
            if (grayImages == null)
            {
                throw new ArgumentNullException(StringDecoder.GetString(37496));
            }

            // B,G,R,Alpha順で画像を並べる。それぞれの画像配列が長さ0または一定であることを確認。
            // 空配列が1、一定配列が共存できない仕様に変更。とくに分析せず、たんにランタイムエラーとする。
            if (!grayImages.Any())
            {
                // An empty dictionary returns null rather than an image, so callers must handle a
                // null result.
                return null;
            }

            // The first entry's size becomes the reference for every other entry and for any
            // zero-filled channel made below.
            var width = grayImages.First().Value.Width;
            var height = grayImages.First().Value.Height;

            // Any entry whose width or height differs from the first is rejected, because
            // Cv2.Merge needs all planes to have the same size.
            if (grayImages.Skip(1).Any(i => i.Value.Width != width || i.Value.Height != height))
            {
                throw new ArgumentOutOfRangeException(StringDecoder.GetString(37496));
            }

            // 画像配列からB, G, R, Alpha画像を抽出する。
            // ColorTypeで合成するのは元絵がColor画像だからという決めつけの処理なので危険かも。。。
            if (!grayImages.ContainsKey(ColorType.ALPHA))
            {
                // These hold only the images created inside this method, so that the finally block
                // disposes them and never disposes an image the caller passed in.
                IImage bGrayImage = null, gGrayImage = null, rGrayImage = null;

                // FirstOrDefault on a missing key yields a default KeyValuePair whose Value is
                // null, which sends that channel to the zero-filled branch below.
                var bGrayKv = grayImages.FirstOrDefault(_ => _.Key == ColorType.BGR_B);
                var bGray = bGrayKv.Value;

                var gGrayKv = grayImages.FirstOrDefault(_ => _.Key == ColorType.BGR_G);
                var gGray = gGrayKv.Value;

                var rGrayKv = grayImages.FirstOrDefault(_ => _.Key == ColorType.BGR_R);
                var rGray = rGrayKv.Value;

                // An input that is already an OpenCvImage is used directly through its mat; the
                // as-cast gives null for any other IImage, which triggers a conversion.
                var bOCvImage = bGray as OpenCvImage;
                var gOCvImage = gGray as OpenCvImage;
                var rOCvImage = rGray as OpenCvImage;

                try
                {
                    if (bOCvImage == null)
                    {
                        if (bGray != null)
                        {
                            // A non-OpenCv image is copied by serialising it with ToBytes and
                            // decoding the bytes into a new OpenCvImage, which is recorded below
                            // for disposal.
                            bOCvImage = new OpenCvImage(bGray.ToBytes(StringDecoder.GetString(37411)));
                        }
                        else
                        {
                            // bのカラーチャンネルが未定義の場合は、0で初期化したグレー画像を作る
                            bOCvImage = CreateZeroedImage(new System.Drawing.Size(width, height), 1) as OpenCvImage;
                        }

                        // Assigned only inside this if-block, so the variable stays null when the
                        // caller's own OpenCvImage is used, and that image is left alive.
                        bGrayImage = bOCvImage;
                    }

                    if (gOCvImage == null)
                    {
                        if (gGray != null)
                        {
                            gOCvImage = new OpenCvImage(gGray.ToBytes(StringDecoder.GetString(37411)));
                        }
                        else
                        {
                            // gのカラーチャンネルが未定義の場合は、0で初期化したグレー画像を作る
                            gOCvImage = CreateZeroedImage(new System.Drawing.Size(width, height), 1) as OpenCvImage;
                        }

                        gGrayImage = gOCvImage;
                    }

                    if (rOCvImage == null)
                    {
                        if (rGray != null)
                        {
                            rOCvImage = new OpenCvImage(rGray.ToBytes(StringDecoder.GetString(37411)));
                        }
                        else
                        {
                            // rのカラーチャンネルが未定義の場合は、0で初期化したグレー画像を作る
                            rOCvImage = CreateZeroedImage(new System.Drawing.Size(width, height), 1) as OpenCvImage;
                        }

                        rGrayImage = rOCvImage;
                    }

                    // 色チャンネルの画像を並び変える
                    var mergedCvImage = new Mat();
                    // Merge writes the planes into the newly allocated mergedCvImage in B, G, R
                    // order, so the result no longer depends on the temporary channel images
                    // released in finally.
                    Cv2.Merge(new Mat[] { bOCvImage?.mat, gOCvImage?.mat, rOCvImage?.mat }, mergedCvImage);

                    return new OpenCvImage(mergedCvImage);
                }
                finally
                {
                    // Runs after the merged image has been built, or after an exception, so
                    // temporaries are released on both paths.
                    bGrayImage?.Dispose();
                    gGrayImage?.Dispose();
                    rGrayImage?.Dispose();
                }
            }
            else
            {
                // Same steps as the 3-channel branch, extended with a fourth alpha plane that is
                // looked up, converted or zero-filled in the same way.
                IImage bGrayImage = null, gGrayImage = null, rGrayImage = null, alphaGrayImage = null;

                var bGrayKv = grayImages.FirstOrDefault(_ => _.Key == ColorType.BGR_B);
                var bGray = bGrayKv.Value;

                var gGrayKv = grayImages.FirstOrDefault(_ => _.Key == ColorType.BGR_G);
                var gGray = gGrayKv.Value;

                var rGrayKv = grayImages.FirstOrDefault(_ => _.Key == ColorType.BGR_R);
                var rGray = rGrayKv.Value;

                var aGrayKv = grayImages.FirstOrDefault(_ => _.Key == ColorType.ALPHA);
                var aGray = aGrayKv.Value;

                var bOCvImage = bGray as OpenCvImage;
                var gOCvImage = gGray as OpenCvImage;
                var rOCvImage = rGray as OpenCvImage;
                var aOCvImage = aGray as OpenCvImage;

                try
                {
                    if (bOCvImage == null)
                    {
                        if (bGray != null)
                        {
                            bOCvImage = new OpenCvImage(bGray.ToBytes(StringDecoder.GetString(37411)));
                        }
                        else
                        {
                            // bのカラーチャンネルが未定義の場合は、0で初期化したグレー画像を作る
                            bOCvImage = CreateZeroedImage(new System.Drawing.Size(width, height), 1) as OpenCvImage;
                        }

                        bGrayImage = bOCvImage;
                    }

                    if (gOCvImage == null)
                    {
                        if (gGray != null)
                        {
                            gOCvImage = new OpenCvImage(gGray.ToBytes(StringDecoder.GetString(37411)));
                        }
                        else
                        {
                            // gのカラーチャンネルが未定義の場合は、0で初期化したグレー画像を作る
                            gOCvImage = CreateZeroedImage(new System.Drawing.Size(width, height), 1) as OpenCvImage;
                        }

                        gGrayImage = gOCvImage;
                    }

                    if (rOCvImage == null)
                    {
                        if (rGray != null)
                        {
                            rOCvImage = new OpenCvImage(rGray.ToBytes(StringDecoder.GetString(37411)));
                        }
                        else
                        {
                            // rのカラーチャンネルが未定義の場合は、0で初期化したグレー画像を作る
                            rOCvImage = CreateZeroedImage(new System.Drawing.Size(width, height), 1) as OpenCvImage;
                        }

                        rGrayImage = rOCvImage;
                    }

                    if (aOCvImage == null)
                    {
                        if (aGray != null)
                        {
                            aOCvImage = new OpenCvImage(aGray.ToBytes(StringDecoder.GetString(37411)));
                        }
                        else
                        {
                            // alphaのカラーチャンネルが未定義の場合は、0で初期化したグレー画像を作る
                            aOCvImage = CreateZeroedImage(new System.Drawing.Size(width, height), 1) as OpenCvImage;
                        }

                        alphaGrayImage = aOCvImage;
                    }

                    // 色チャンネルの画像を並び変える
                    var mergedCvImage = new Mat();
                    // Gives a 4-channel result ordered B, G, R, alpha.
                    Cv2.Merge(new Mat[] { bOCvImage?.mat, gOCvImage?.mat, rOCvImage?.mat, aOCvImage?.mat }, mergedCvImage);

                    return new OpenCvImage(mergedCvImage);
                }
                finally
                {
                    bGrayImage?.Dispose();
                    gGrayImage?.Dispose();
                    rGrayImage?.Dispose();
                    alphaGrayImage?.Dispose();
                }
            }
        }

        /// <summary>
        /// Mat.Clone copies the pixel data, so later in-place filters on either image do not affect
        /// the other.
        /// </summary>
        public override IImage Clone()
        {
            return new OpenCvImage(this.mat.Clone());
        }

        public override int Mean(IImage mask = null)
        {
            try
            {
                // A mask that is not an OpenCvImage becomes null here, so the mean is taken over
                // the whole image instead of the masked area; the result is then cast to int.
                var maskCvImage = mask as OpenCvImage;
                return (int)mat.Mean(maskCvImage?.mat);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(StringDecoder.GetString(37155), e, false);
                throw;
            }
        }

        public override void MedianFilter(int kernelSize = 3)
        {
            // Sizes below 3 are rejected here; OpenCV's median blur also needs an odd size, which
            // is not checked here and is left to OpenCV to enforce.
            if (kernelSize < 3)
            {
                throw new ArgumentOutOfRangeException(StringDecoder.GetString(37127));
            }

            // Filters below replace mat with a new result and dispose the old one in finally; if
            // the filter throws, mat still refers to the old Mat, which is then kept.
            Mat prevMat = null;
            try
            {
                prevMat = mat;
                // MedianBlur returns a new Mat, so the old one stays referenced by prevMat until
                // the finally block disposes it.
                this.mat = mat.MedianBlur(kernelSize);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(StringDecoder.GetString(37317), e, false);
                throw;
            }
            finally
            {
                if (!ReferenceEquals(prevMat, mat)) prevMat?.Dispose();
            }
        }

        public override void GaussianFilter(int kernelSize = 3, double sigmaX = 1.0)
        {
            if (kernelSize < 3)
            {
                throw new ArgumentOutOfRangeException(StringDecoder.GetString(37293));
            }

            Mat prevMat = null;
            try
            {
                prevMat = mat;
                // Uses a square kernelSize×kernelSize kernel; passing 0 for sigmaY makes OpenCV
                // use sigmaX for the vertical direction as well.
                this.mat = mat.GaussianBlur(new OpenCvSharp.Size(kernelSize, kernelSize), sigmaX, 0, BorderTypes.Default);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(StringDecoder.GetString(37296), e, false);
                throw;
            }
            finally
            {
                if (!ReferenceEquals(prevMat, mat)) prevMat?.Dispose();
            }
        }

        public override void Blur(int kernelSize = 3)
        {
            if (kernelSize < 3)
            {
                throw new ArgumentOutOfRangeException(StringDecoder.GetString(37272));
            }

            Mat prevMat = null;
            try
            {
                prevMat = mat;
                // Box average over a square kernelSize×kernelSize window; with the default 3, each
                // output pixel is the mean of its 3×3 neighbourhood.
                this.mat = mat.Blur(new OpenCvSharp.Size(kernelSize, kernelSize));
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(StringDecoder.GetString(36975), e, false);
                throw;
            }
            finally
            {
                if (!ReferenceEquals(prevMat, mat)) prevMat?.Dispose();
            }
        }

        /// <summary>
        /// The parameters arrive as (sigmaSpace, sigmaColor) but OpenCV takes (sigmaColor,
        /// sigmaSpace), so they are passed in swapped order to match OpenCV's argument positions.
        /// </summary>
        public override void BilateralFilter(int d, double sigmaSpace, double sigmaColor)
        {
            Mat prevMat = null;
            try
            {
                prevMat = mat;
                this.mat = mat.BilateralFilter(d, sigmaColor, sigmaSpace);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(StringDecoder.GetString(36952), e, false);
                throw;
            }
            finally
            {
                if (!ReferenceEquals(prevMat, mat)) prevMat?.Dispose();
            }
        }

        public override void UnSharpMaskingFilter(int k)
        {
            Mat prevMat = null;
            try
            {
                // The nine weights sum to 1 for any k (eight times -k/9 plus 1 + 8k/9), so flat
                // regions keep their value while edges are boosted; with k = 9 the centre weight
                // is 9 and each neighbour is -1.
                float[] pixels = {
                    -k / 9.0f, -k / 9.0f, -k / 9.0f,
                    -k / 9.0f, 1 + 8 * k / 9.0f, -k / 9.0f,
                    -k / 9.0f, -k / 9.0f, -k / 9.0f
                };

                var kernel2D = Mat.FromPixelData(3, 3, MatType.CV_32FC1, pixels);

                prevMat = mat;
                // Passing the source depth keeps the pixel type, so on 8-bit images results
                // outside 0 to 255 are clipped by OpenCV's saturation.
                this.mat = mat.Filter2D(mat.Depth(), kernel2D);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(StringDecoder.GetString(37106), e, false);
                throw;
            }
            finally
            {
                if (!ReferenceEquals(prevMat, mat)) prevMat?.Dispose();
            }
        }

        public override void SobelFilter(int xorder, int yorder, int kernelSize)
        {
            Mat prevMat = null;
            try
            {
                prevMat = mat;
                // The output keeps the input depth; on an 8-bit image, negative derivatives
                // saturate to 0, so only edges rising in the derivative direction remain.
                this.mat = mat.Sobel(mat.Depth(), xorder, yorder, kernelSize);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(StringDecoder.GetString(37032), e, false);
                throw;
            }
            finally
            {
                if (!ReferenceEquals(prevMat, mat)) prevMat?.Dispose();
            }
        }

        public override void LaplacianFilter(int kernelSize)
        {
            Mat prevMat = null;
            try
            {
                prevMat = mat;
                // Keeps the input depth as Sobel does, so negative Laplacian responses saturate to
                // 0 on 8-bit images.
                this.mat = mat.Laplacian(mat.Depth(), kernelSize);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(StringDecoder.GetString(37013), e, false);
                throw;
            }
            finally
            {
                if (!ReferenceEquals(prevMat, mat)) prevMat?.Dispose();
            }
        }

        /// <summary>
        /// Computes the Prewitt edge strength sqrt(gx² + gy²) from horizontal and vertical 3×3
        /// differences. Unlike the other filters, this one writes its result into the existing mat
        /// instead of swapping in a new Mat.
        /// </summary>
        public override void PrewittFilter()
        {
            try
            {
                var pixelsX = new float[]{
                    -1, 0, 1,
                    -1, 0, 1,
                    -1, 0, 1
                };

                var pixelsY = new float[]{
                    -1, -1, -1,
                    0,  0,  0,
                    1,  1,  1
                };

                var kernel2DX = Mat.FromPixelData(3, 3, MatType.CV_32FC1, pixelsX);
                var kernel2DY = Mat.FromPixelData(3, 3, MatType.CV_32FC1, pixelsY);

                // The pixel type is saved before Magnitude overwrites mat with float data, so it
                // can be restored afterwards.
                var type = mat.Type();

                // Both responses are computed as 32-bit float so that negative gradients survive;
                // Cv2.Magnitude requires float inputs.
                using (var x = mat.Filter2D(MatType.CV_32F, kernel2DX))
                using (var y = mat.Filter2D(MatType.CV_32F, kernel2DY))
                {
                    // At a vertical step from 0 to 255, gx = 3 × 255 = 765 and gy = 0, so the
                    // magnitude is 765.
                    Cv2.Magnitude(x, y, mat);
                    // Converts back to the saved type; on 8-bit images a magnitude such as 765
                    // saturates to 255.
                    mat.ConvertTo(mat, type, 1, 0);
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(StringDecoder.GetString(40785), e, false);
                throw;
            }
        }

        /// <summary>
        /// Replaces this image with a binary mask produced by watershed segmentation. Markers come
        /// from two thresholdings of this image, and the flooding runs over the colour image passed
        /// in. If the passed image is not an OpenCvImage, or either thresholded image is not one,
        /// the method returns early and leaves this image unchanged; prevMat is then still null, so
        /// nothing is disposed.
        /// </summary>
        public override void WaterShedCorrect(IImage image, double upperThreshold, double lowerThreshold)
        {
            Mat prevMat = null;
            try
            {
                var markerImage = image as OpenCvImage;
                if (markerImage == null)
                {
                    return;
                }

                // The marker map starts at 0, meaning unknown; the two constant Mats supply the
                // label values 255 and 1 that are copied in through the threshold masks.
                using (var markers = new Mat(Height, Width, MatType.CV_8UC1, new Scalar(0)))
                using (var bgThreshImage = this.CreateThresholdedImage(upperThreshold, false))
                using (var fgThreshImage = this.CreateThresholdedImage(lowerThreshold, true))
                using (var bgThreshMarker = new Mat(Height, Width, MatType.CV_8UC1, new Scalar(255)))
                using (var fgThreshMarker = new Mat(Height, Width, MatType.CV_8UC1, new Scalar(1)))
                {
                    var bgOCV = bgThreshImage as OpenCvImage;
                    if (bgOCV == null)
                    {
                        return;
                    }

                    // Pixels selected by the non-inverted threshold at upperThreshold are labelled
                    // 255.
                    bgThreshMarker.CopyTo(markers, bgOCV.mat);

                    var fgOCV = fgThreshImage as OpenCvImage;
                    if (fgOCV == null)
                    {
                        return;
                    }

                    // Copied second, so a pixel selected by both thresholds ends up with label 1.
                    fgThreshMarker.CopyTo(markers, fgOCV.mat);

                    // OpenCV's watershed needs a 32-bit signed marker image.
                    markers.ConvertTo(markers, MatType.CV_32SC1);

                    // Watershed needs a 3-channel 8-bit image, so other channel counts are
                    // converted on a clone, leaving the caller's image untouched.
                    if (markerImage.ChannelNum != 3)
                    {
                        using (var tmp = markerImage.Clone())
                        {
                            tmp.ConvertChannel(3);
                            var tmpOCV = tmp as OpenCvImage;
                            tmpOCV?.mat.Watershed(markers);
                        }
                    }
                    else
                    {
                        //ウォーターシェッドアルゴリズム
                        markerImage.mat.Watershed(markers);
                    }

                    // Converting back to 8-bit saturates the watershed boundary value -1 to 0, so
                    // boundaries, unknown pixels and label 1 all end up at 1 or below.
                    markers.ConvertTo(markers, MatType.CV_8U);

                    prevMat = mat;

                    // Only labels above 1.5, that is the 255 region and anything flooded from it,
                    // become 255; everything else becomes 0.
                    this.mat = markers.Threshold(1.5, 255, ThresholdTypes.Binary);
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(StringDecoder.GetString(40715), e, false);
                throw;
            }
            finally
            {
                if (!ReferenceEquals(prevMat, mat)) prevMat?.Dispose();
            }
        }

        /// <summary>
        /// ConvertScaleAbs computes |alpha·p + beta| and saturates it to 8-bit, so the result is
        /// always 8-bit unsigned; for example, alpha 1.5, beta 10 and p = 100 give 160.
        /// </summary>
        public override void ConvertBrightnessAndContrast(double alpha, double beta)
        {
            Mat prevMat = null;
            try
            {
                prevMat = mat;
                this.mat = mat.ConvertScaleAbs(alpha, beta);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(StringDecoder.GetString(40869), e, false);
                throw;
            }
            finally
            {
                if (!ReferenceEquals(prevMat, mat)) prevMat?.Dispose();
            }
        }

        /// <summary>
        /// Returns a run-length profile of the columns: pairs of (0, gap width) and (1, blob width)
        /// from left to right. For example, in a 10-column profile with blobs covering columns 2–4
        /// and 7, the result is (0,2), (1,3), (0,2), (1,1), (0,2).
        /// </summary>
        public override IList<KeyValuePair<int, int>> GetBinaryFrequencyX(double threshold, Rectangle? rectangle = null)
        {
            // The threshold must lie between 0 and 1 inclusive; it is passed unchanged to
            // CreateThresholdedImage.
            if ((threshold < 0) || (threshold > 1.0))
            {
                throw new ArgumentOutOfRangeException(StringDecoder.GetString(40855));
            }

            Rectangle r;
            if (rectangle.HasValue == false)
            {
                r = new Rectangle(0, 0, this.Width, Height);
            }
            else
            {
                r = rectangle.Value;

                // Only the right and bottom edges are checked; a negative X or Y passes through to
                // Crop, which pads the area outside the image with zeros.
                if (((r.X + r.Width) > this.Width) ||
                    ((r.Y + r.Height) > this.Height))
                {
                    throw new ArgumentOutOfRangeException(StringDecoder.GetString(40861));
                }
            }

            // The area is cropped, converted to grayscale, and squeezed to one row of the same
            // width, so each column becomes a single value before it is binarised.
            using (var onlyRectImage = this.Crop(r.X, r.Y, r.Width, r.Height))
            using (var grayImage = onlyRectImage.CreateGrayscaledImage())
            //1行に対して2値化
            using (var resizeImage = grayImage.CreateResizedImage(onlyRectImage.Width, 1, ResizeMode.Normal))
            using (var bthresholdImage = resizeImage.CreateThresholdedImage(threshold, inverse: false))
            {
                var bthrOCVImage = bthresholdImage as OpenCvImage;
                OpenCvImage tmpNewHandle = null;
                // A non-OpenCv thresholded image is re-created through bytes so that its mat can
                // be read; tmpNewHandle makes sure only that copy is disposed.
                if (bthrOCVImage == null)
                {
                    bthrOCVImage = new OpenCvImage(bthresholdImage.ToBytes(StringDecoder.GetString(40547)));
                    tmpNewHandle = bthrOCVImage;
                }

                IList<KeyValuePair<int, int>> tmp = new List<KeyValuePair<int, int>>();
                try
                {
                    var beforeResizeBlobs = bthrOCVImage.GetConnectedComponetBlobs(0.5);
                    if (beforeResizeBlobs.Count > 0)
                    {
                        var firstBlob = beforeResizeBlobs.First();
                        // A zero-width starting blob at column 0 makes the first gap equal to the
                        // first blob's Left; the gap widths only come out non-negative when the
                        // blobs arrive ordered by Left.
                        IBlob preBlob = new Blob
                        {
                            Area = 0,
                            Rect = new Rectangle(0, 0
                            , 0, firstBlob.Height),
                            Threshold = 0.5
                        };

                        foreach (var b in beforeResizeBlobs)
                        {
                            // A blob starting at column 0 has no gap before it, so no (0, 0) entry
                            // is emitted.
                            if (b.Left != 0)
                            {
                                tmp.Add(new KeyValuePair<int, int>(0, b.Left - preBlob.Right));
                            }
                            tmp.Add(new KeyValuePair<int, int>(1, b.Width));
                            preBlob = b;
                        }

                        // Adds the trailing gap between the last blob's Right and the row width,
                        // unless the last blob reaches the edge.
                        if ((bthrOCVImage.Width - preBlob.Right) != 0)
                        {
                            tmp.Add(new KeyValuePair<int, int>(0, bthrOCVImage.Width - preBlob.Right));
                        }
                    }
                    else
                    {
                        // With no blobs, the whole row is reported as one gap of full width.
                        tmp.Add(new KeyValuePair<int, int>(0, bthrOCVImage.Width));
                    }

                    return tmp;
                }
                catch (Exception e)
                {
                    LogManager.Logger.Error(StringDecoder.GetString(40512), e, false);
                    throw;
                }
                finally
                {
                    tmpNewHandle?.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns one gray value per column of the area, taken from the one-row resize of the
        /// grayscaled crop; the list length equals the area's width.
        /// </summary>
        public override IList<int> GetHistogramX(Rectangle? rectangle = null)
        {
            Rectangle r;
            if (rectangle.HasValue == false)
            {
                r = new Rectangle(0, 0, this.Width, Height);
            }
            else
            {
                r = rectangle.Value;

                if (((r.X + r.Width) > this.Width) ||
                    ((r.Y + r.Height) > this.Height))
                {
                    throw new ArgumentOutOfRangeException(StringDecoder.GetString(40672));
                }
            }

            using (var onlyRectImage = this.Crop(r.X, r.Y, r.Width, r.Height))
            using (var grayImage = onlyRectImage.CreateGrayscaledImage())
            using (var resizeImage = grayImage.CreateResizedImage(onlyRectImage.Width, 1, ResizeMode.Normal))
            {
                var ocvImage = resizeImage as OpenCvImage;
                OpenCvImage tmpNewHandle = null;
                if (ocvImage == null)
                {
                    ocvImage = new OpenCvImage(resizeImage.ToBytes(StringDecoder.GetString(40694)));
                    tmpNewHandle = ocvImage;
                }

                IList<int> tmp = new List<int>();
                try
                {
                    for (int y = 0; y < ocvImage.Height; y++)
                    {
                        for (int x = 0; x < ocvImage.Width; x++)
                        {
                            // Reads 8-bit pixels; the outer loop runs once because the resize
                            // leaves a single row.
                            var p = ocvImage.mat.At<byte>(y, x);
                            tmp.Add(p);
                        }
                    }
                    return tmp;
                }
                catch (Exception e)
                {
                    LogManager.Logger.Error(StringDecoder.GetString(40691), e, false);
                    throw;
                }
                finally
                {
                    tmpNewHandle?.Dispose();
                }
            }
        }

        /// <summary>
        /// Gives the same column classification as GetBinaryFrequencyX, but expanded to one 0 or 1
        /// entry per column. For example, a 6-column row with one blob over columns 1–2 gives
        /// 0,1,1,0,0,0.
        /// </summary>
        public override IList<int> GetBinaryHistogramX(double threshold, Rectangle? rectangle = null)
        {
            if ((threshold < 0) || (threshold > 1.0))
            {
                throw new ArgumentOutOfRangeException(StringDecoder.GetString(40653));
            }

            Rectangle r;
            if (rectangle.HasValue == false)
            {
                r = new Rectangle(0, 0, this.Width, Height);
            }
            else
            {
                r = rectangle.Value;

                if (((r.X + r.Width) > this.Width) ||
                    ((r.Y + r.Height) > this.Height))
                {
                    throw new ArgumentOutOfRangeException(StringDecoder.GetString(40659));
                }
            }

            using (var onlyRectImage = this.Crop(r.X, r.Y, r.Width, r.Height))
            using (var grayImage = onlyRectImage.CreateGrayscaledImage())
            //1行に対して2値化
            using (var resizeImage = grayImage.CreateResizedImage(onlyRectImage.Width, 1, ResizeMode.Normal))
            using (var bthresholdImage = resizeImage.CreateThresholdedImage(threshold, inverse: false))
            {
                var bthrOCVImage = bthresholdImage as OpenCvImage;
                OpenCvImage tmpNewHandle = null;
                if (bthrOCVImage == null)
                {
                    bthrOCVImage = new OpenCvImage(bthresholdImage.ToBytes(StringDecoder.GetString(40665)));
                    tmpNewHandle = bthrOCVImage;
                }

                IList<int> tmp = new List<int>();
                try
                {
                    var beforeResizeBlobs = bthrOCVImage.GetConnectedComponetBlobs(0.5);
                    if (beforeResizeBlobs.Count > 0)
                    {
                        var firstBlob = beforeResizeBlobs.First();
                        IBlob preBlob = new Blob
                        {
                            Area = 0,
                            Rect = new Rectangle(0, 0
                            , 0, firstBlob.Height),
                            Threshold = 0.5
                        };

                        foreach (var b in beforeResizeBlobs)
                        {
                            if (b.Left != 0)
                            {
                                // Gap columns run from the previous blob's Right up to the current
                                // blob's Left; Right is the first column after the blob.
                                for (int i = preBlob.Right; i < b.Left; i++)
                                {
                                    tmp.Add(0);
                                }
                            }
                            // Columns from Left up to, but not including, Right are marked 1.
                            for (int i = b.Left; i < b.Right; i++)
                            {
                                tmp.Add(1);
                            }
                            preBlob = b;
                        }

                        // Pads with zeros until the list is exactly one entry per column.
                        if ((bthrOCVImage.Width - preBlob.Right) != 0)
                        {
                            while (bthrOCVImage.Width != tmp.Count)
                            {
                                tmp.Add(0);
                            }
                        }
                    }
                    else
                    {
                        // With no blobs, every column is 0.
                        for (int i = 0; i < bthrOCVImage.Width; i++)
                        {
                            tmp.Add(0);
                        }
                    }

                    return tmp;
                }
                catch (Exception e)
                {
                    LogManager.Logger.Error(StringDecoder.GetString(40610), e, false);
                    throw;
                }
                finally
                {
                    tmpNewHandle?.Dispose();
                }
            }
        }

        /// <summary>
        /// Copies a width×height area whose top-left corner is (x, y) and which may extend past the
        /// image. Any part outside the image is filled with zeros, and the result always has the
        /// requested size. An area that lies completely outside the image is rejected, as is a zero
        /// or negative width or height.
        /// </summary>
        public override IImage Crop(int x, int y, int width, int height)
        {
            if (x > this.Width)
            {
                throw new ArgumentOutOfRangeException(StringDecoder.GetString(40636));
            }
            if (y > this.Height)
            {
                throw new ArgumentOutOfRangeException(StringDecoder.GetString(40634));
            }
            if (width <= 0)
            {
                throw new ArgumentOutOfRangeException(StringDecoder.GetString(40632));
            }
            if (height <= 0)
            {
                throw new ArgumentOutOfRangeException(StringDecoder.GetString(40578));
            }

            var x2 = x + width;
            var y2 = y + height;

            if (x2 <= 0)
            {
                throw new ArgumentOutOfRangeException(StringDecoder.GetString(40636));
            }

            if (y2 <= 0)
            {
                throw new ArgumentOutOfRangeException(StringDecoder.GetString(40634));
            }

            // The common case: the area lies fully inside the image, and Clone detaches it from
            // the parent's memory.
            if (x >= 0 && y >= 0 && x2 <= this.Width && y2 <= Height)
            {
                // 元画像格納領域内に収まる場合
                return new OpenCvImage(this.mat[new Rect(x, y, width, height)].Clone());
            }
            else
            {
                Mat canvas = null;
                try
                {
                    // 元画像格納領域を超えてトリミングを行う場合、対応する幅、高さを計算
                    int cpEffectX = (x > 0) ? x : 0;
                    int cpEffectY = (y > 0) ? y : 0;

                    // A negative x shortens the copied width by the part left of the image, and
                    // the width is then clipped at the right edge; for a 100×80 image and
                    // Crop(-10, 70, 30, 20), the copied part is 20×10 starting at (0, 70).
                    var cpEffectWidth = (x < 0) ? width + x : width;
                    if ((cpEffectX + cpEffectWidth) > this.Width)
                    {
                        cpEffectWidth = this.Width - cpEffectX;
                    }

                    var cpEffectHeight = (y < 0) ? height + y : height;
                    if ((cpEffectY + cpEffectHeight) > this.Height)
                    {
                        cpEffectHeight = this.Height - cpEffectY;
                    }

                    //指定されたトリミング領域（矩形）にコピーする
                    int canvasX = (x > 0) ? 0 : -x;
                    // The copied part is placed after the padding; in the example above it lands
                    // at (10, 0) on a 30-wide, 20-tall zero canvas.
                    int canvasY = (y > 0) ? 0 : -y;

                    using (var tempMat = new Mat(this.mat, new Rect(cpEffectX, cpEffectY, cpEffectWidth, cpEffectHeight)))
                    {
                        // Uses the source type so that assigning the copied part keeps channels
                        // and depth unchanged.
                        canvas = (Mat)Mat.Zeros(height, width, this.mat.Type());
                        // Assigning to the ROI of canvas copies tempMat's pixels into that
                        // sub-area.
                        canvas[new Rect(canvasX, canvasY, cpEffectWidth, cpEffectHeight)] = tempMat;

                        var image = new OpenCvImage(canvas);

                        // Ownership of canvas has passed to image; clearing the local stops the
                        // catch block from disposing a Mat that is already in use.
                        canvas = null;

                        return image;
                    }
                }
                catch (Exception e)
                {
                    LogManager.Logger.Error(StringDecoder.GetString(40589), e, false);
                    // Runs only if canvas has not yet been handed to a new image, releasing the
                    // partly built Mat before the exception is rethrown.
                    canvas?.Dispose();

                    throw;
                }
            }
        }

        /// <summary>
        /// Forwards to the coordinate overload, so the same padding and rejection rules apply.
        /// </summary>
        public override IImage Crop(Rectangle rectangle)
        {
            return this.Crop(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }

        /// <summary>
        /// Flood-fills a copy of this image with 255, starting from seedPoint; this image is not
        /// changed, and the filled copy is returned as a new OpenCvImage.
        /// </summary>
        public override IImage CreateGrayFloodFill(System.Drawing.Point seedPoint)
        {
            var target = this.mat.Clone();
            // FloodFill requires a mask two pixels wider and taller than the image; starting at
            // zero, it places no limit on the fill.
            var mask = (Mat)Mat.Zeros(target.Size().Height + 2, target.Size().Width + 2, MatType.CV_8UC1);

            try
            {
                target.FloodFill(mask, new OpenCvSharp.Point(seedPoint.X, seedPoint.Y), new Scalar(255));
                var newImage = new OpenCvImage(target);

                // The new image now owns target, so the local is cleared and the catch block would
                // not dispose it.
                target = null;

                return newImage;
            }
            catch (Exception)
            {
                target?.Dispose();
                throw;
            }
        }
    }
}
