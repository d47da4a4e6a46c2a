/*
 * Builds and transforms OpenCV-backed images held in the Mat field mat. It merges separate gray
 * planes into one colour image, runs in-place filters and a watershed correction, extracts one-row
 * column profiles, and crops with zero padding. Every in-place operation swaps mat for a new
 * result and releases the old Mat only after the swap has succeeded. The profile methods chain
 * Crop, grayscale conversion, resizing to one row and, for the binary variants, thresholding and
 * blob search, disposing each temporary image on the way out.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Belsarel.VI.Core.Logging;
using OpenCvSharp;
using OpenCvSharp.Extensions;

namespace Belsarel.VI.Core.Data.OpenCv
{
    /// <summary>
    /// OpenCVにより画像処理を行うクラス。
    /// </summary>
    public partial class OpenCvImage : Image
    {
        /// <summary>
        /// Merges single-channel planes into one image, choosing four channels when an Alpha entry
        /// exists and three otherwise. Absent colour entries become all-zero planes of the shared
        /// size, and the caller's images are never disposed here.
        /// </summary>
        public static IImage CreateMergeImage(IDictionary<ColorType, IImage> grayImages)
        {
            if (grayImages == null)
            {
                throw new ArgumentNullException($"{nameof(grayImages)} is null.");
            }

            // An empty dictionary is not an error: the caller gets null and must handle it.
            if (grayImages.Any() == false)
            {
                return null;
            }

            // The first entry's size is the reference that every other plane must match exactly,
            // and it is also the size of any zero plane created below.
            var first = grayImages.First();
            var width = first.Value.Width;
            var height = grayImages.First().Value.Height;

            foreach (var pair in grayImages.Skip(1))
            {
                if (width != pair.Value.Width || height != pair.Value.Height)
                {
                    throw new ArgumentOutOfRangeException($"{nameof(grayImages)} of size is different.");
                }
            }

            // Only the presence of the Alpha key chooses the branch, so a dictionary holding only
            // Alpha still yields a four-channel image built from three zero planes plus the alpha
            // plane.
            if (grayImages.ContainsKey(ColorType.Alpha))
            {
                // These locals are set only for planes created inside this method, so the finally
                // block releases those and leaves the caller's OpenCvImage instances alone.
                IImage red = null;
                IImage blue = null;
                IImage green = null;
                IImage alpha = null;

                // FirstOrDefault returns a default pair for a missing key, so r, g, b or a is null
                // when that colour is absent, and the branches below then substitute a zero plane.
                var r = grayImages.FirstOrDefault(data => data.Key == ColorType.Red).Value;
                var g = grayImages.FirstOrDefault(data => data.Key == ColorType.Green).Value;
                var b = grayImages.FirstOrDefault(data => data.Key == ColorType.Blue).Value;
                var a = grayImages.FirstOrDefault(data => data.Key == ColorType.Alpha).Value;

                var imageR = r as OpenCvImage;
                var imageG = g as OpenCvImage;
                var imageB = b as OpenCvImage;
                var imageA = a as OpenCvImage;

                try
                {
                    if (imageR == null)
                    {
                        // An IImage that is not an OpenCvImage is re-encoded through BMP bytes
                        // into a new OpenCvImage, because Merge needs the underlying Mat of every
                        // plane.
                        imageR = (r != null) ? new OpenCvImage(r.ToBytes(".bmp")) : CreateZeroedImage(new System.Drawing.Size(width, height)) as OpenCvImage;
                        red = imageR;
                    }

                    if (imageG == null)
                    {
                        imageG = (g != null) ? new OpenCvImage(g.ToBytes(".bmp")) : CreateZeroedImage(new System.Drawing.Size(width, height)) as OpenCvImage;
                        green = imageG;
                    }

                    if (imageB == null)
                    {
                        imageB = (b != null) ? new OpenCvImage(b.ToBytes(".bmp")) : CreateZeroedImage(new System.Drawing.Size(width, height)) as OpenCvImage;
                        blue = imageB;
                    }

                    if (imageA == null)
                    {
                        imageA = (a != null) ? new OpenCvImage(a.ToBytes(".bmp")) : CreateZeroedImage(new System.Drawing.Size(width, height)) as OpenCvImage;
                        alpha = imageA;
                    }

                    var mat = new Mat();
                    // Planes are merged in the order red, green, blue, alpha, so channel 0 of the
                    // result holds the red plane. The new Mat is owned by the returned image, not
                    // by the temporaries disposed below.
                    Cv2.Merge(new[] { imageR.mat, imageG.mat, imageB.mat, imageA.mat }, mat);

                    var image = new OpenCvImage(mat);
                    return image;
                }
                finally
                {
                    red?.Dispose();
                    green?.Dispose();
                    blue?.Dispose();
                    alpha?.Dispose();
                }
            }
            else
            {
                // Same flow as the alpha branch, but with three planes and no alpha slot.
                IImage red = null;
                IImage blue = null;
                IImage green = null;

                var r = grayImages.FirstOrDefault(data => data.Key == ColorType.Red).Value;
                var g = grayImages.FirstOrDefault(data => data.Key == ColorType.Green).Value;
                var b = grayImages.FirstOrDefault(data => data.Key == ColorType.Blue).Value;

                var imageR = r as OpenCvImage;
                var imageG = g as OpenCvImage;
                var imageB = b as OpenCvImage;

                try
                {
                    if (imageR == null)
                    {
                        imageR = (r != null) ? new OpenCvImage(r.ToBytes(".bmp")) : CreateZeroedImage(new System.Drawing.Size(width, height)) as OpenCvImage;
                        red = imageR;
                    }

                    if (imageG == null)
                    {
                        imageG = (g != null) ? new OpenCvImage(g.ToBytes(".bmp")) : CreateZeroedImage(new System.Drawing.Size(width, height)) as OpenCvImage;
                        green = imageG;
                    }

                    if (imageB == null)
                    {
                        imageB = (b != null) ? new OpenCvImage(b.ToBytes(".bmp")) : CreateZeroedImage(new System.Drawing.Size(width, height)) as OpenCvImage;
                        blue = imageB;
                    }

                    var mat = new Mat();
                    // Channel order here is red, green, blue, with red in channel 0.
                    Cv2.Merge(new[] { imageR.mat, imageG.mat, imageB.mat }, mat);

                    var image = new OpenCvImage(mat);
                    return image;
                }
                finally
                {
                    red?.Dispose();
                    green?.Dispose();
                    blue?.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns a new image over a deep copy of the pixel data, so filtering the clone leaves
        /// this instance unchanged.
        /// </summary>
        public override IImage Clone()
        {
            var image = this ?? new OpenCvImage(ToBytes());
            return new OpenCvImage(image.mat.Clone());
        }

        public override int Mean()
        {
            return (int)mat.Mean();
        }

        /// <summary>
        /// Replaces the pixels with their median over a kernelSize by kernelSize window. Sizes
        /// below 3 are rejected before mat is touched.
        /// </summary>
        public override void MedianFilter(int kernelSize = 3)
        {
            if (kernelSize < 3)
            {
                throw new ArgumentOutOfRangeException($"{nameof(kernelSize)} is less than 3.");
            }

            // The previous Mat is kept in bk so it can be released once mat refers to the filtered
            // result; if the filter throws, mat still refers to it and it is kept. The same pattern
            // is used by the other in-place filters.
            Mat bk = null;
            try
            {
                bk = mat;
                mat = mat.MedianBlur(kernelSize);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error($"{nameof(OpenCvImage)}.{nameof(MedianFilter)} is error.", ex);
                throw;
            }
            finally
            {
                if (!ReferenceEquals(bk, mat)) bk?.Dispose();
            }
        }

        /// <summary>
        /// Gaussian smoothing with a square kernelSize window. Passing 0 as the Y sigma makes
        /// OpenCV reuse sigmaX vertically, so the blur is isotropic.
        /// </summary>
        public override void GaussianFilter(int kernelSize = 3, double sigmaX = 1.0)
        {
            if (kernelSize < 3)
            {
                throw new ArgumentOutOfRangeException($"{nameof(kernelSize)} is less than 3.");
            }

            Mat bk = null;
            try
            {
                bk = mat;
                mat = mat.GaussianBlur(new OpenCvSharp.Size(kernelSize, kernelSize), sigmaX, 0, BorderTypes.Default);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error($"{nameof(OpenCvImage)}.{nameof(GaussianFilter)} is error.", ex);
                throw;
            }
            finally
            {
                if (!ReferenceEquals(bk, mat)) bk?.Dispose();
            }
        }

        /// <summary>
        /// Box (mean) filter over a square kernelSize window. The null anchor means the window is
        /// centred on each pixel.
        /// </summary>
        public override void Blur(int kernelSize = 3)
        {
            if (kernelSize < 3)
            {
                throw new ArgumentOutOfRangeException($"{nameof(kernelSize)} is less than 3.");
            }

            Mat bk = null;
            try
            {
                bk = mat;
                mat = mat.Blur(new OpenCvSharp.Size(kernelSize, kernelSize), null, BorderTypes.Default);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error($"{nameof(OpenCvImage)}.{nameof(Blur)} is error.", ex);
                throw;
            }
            finally
            {
                if (!ReferenceEquals(bk, mat)) bk?.Dispose();
            }
        }

        /// <summary>
        /// Edge-preserving smoothing with no argument checks. Any rejection of d or the sigmas
        /// comes from OpenCV as an exception, which is logged and rethrown.
        /// </summary>
        public override void BilateralFilter(int d, double sigmaSpace, double sigmaColor)
        {
            Mat bk = null;
            try
            {
                bk = mat;
                // The library expects sigmaColor before sigmaSpace, so the arguments are swapped
                // here relative to this method's parameter order.
                mat = mat.BilateralFilter(d, sigmaColor, sigmaSpace, BorderTypes.Default);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error($"{nameof(OpenCvImage)}.{nameof(BilateralFilter)} is error.", ex);
                throw;
            }
            finally
            {
                if (!ReferenceEquals(bk, mat)) bk?.Dispose();
            }
        }

        /// <summary>
        /// Sharpens with a 3x3 kernel whose strength grows with k. k = 0 gives the identity kernel
        /// and leaves the image unchanged.
        /// </summary>
        public override void UnSharpMaskingFilter(int k)
        {
            Mat bk = null;
            try
            {
                // The kernel weights sum to 1 (the centre 1 + 8k/9 cancels the eight -k/9
                // neighbours), so flat areas keep their value. For k = 9 the neighbours are -1 and
                // the centre is 9.
                var mask = new float[] { -k / 9f, -k / 9f, -k / 9f,
                                                -k / 9f, 1 + 8 * k / 9f, -k / 9f,
                                                -k / 9f, -k / 9f, -k / 9f
                                            };
                var kernel = new Mat(3, 3, MatType.CV_32FC1, mask);

                bk = mat;
                // The output keeps the source depth, so on 8-bit images the sharpened values are
                // saturated into 0..255.
                mat = mat.Filter2D(mat.Depth(), kernel, null, 0, BorderTypes.Default);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error($"{nameof(OpenCvImage)}.{nameof(UnSharpMaskingFilter)} is error.", ex);
                throw;
            }
            finally
            {
                if (!ReferenceEquals(bk, mat)) bk?.Dispose();
            }
        }

        /// <summary>
        /// Replaces the image with its Sobel derivative of the given x and y orders, with scale 1
        /// and offset 0. Because the source depth is kept, negative responses on 8-bit input
        /// saturate to 0.
        /// </summary>
        public override void SobelFilter(int xorder, int yorder, int kernelSize)
        {
            Mat bk = null;
            try
            {
                bk = mat;
                mat = mat.Sobel(mat.Depth(), xorder, yorder, kernelSize, 1, 0, BorderTypes.Default);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error($"{nameof(OpenCvImage)}.{nameof(SobelFilter)} is error.", ex);
                throw;
            }
            finally
            {
                if (!ReferenceEquals(bk, mat)) bk?.Dispose();
            }
        }

        /// <summary>
        /// Replaces the image with its Laplacian, kept at the source depth, so on 8-bit input
        /// values outside 0..255 are saturated.
        /// </summary>
        public override void LaplacianFilter(int kernelSize)
        {
            Mat bk = null;
            try
            {
                bk = mat;
                mat = mat.Laplacian(mat.Depth(), kernelSize, 1, 0, BorderTypes.Default);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error($"{nameof(OpenCvSharp)}.{nameof(LaplacianFilter)} is error.", ex);
                throw;
            }
            finally
            {
                if (!ReferenceEquals(bk, mat)) bk?.Dispose();
            }
        }

        /// <summary>
        /// Replaces the image with its Prewitt gradient magnitude, sqrt(gx² + gy²). Unlike the
        /// other filters, it writes the result back into the existing mat instead of swapping in a
        /// new one.
        /// </summary>
        public override void PrewittFilter()
        {
            try
            {
                // x responds to horizontal change (right column minus left column), and y responds
                // to vertical change (bottom row minus top row).
                var x = new float[] { -1, 0, 1, -1, 0, 1, -1, 0, 1 };
                var y = new float[] { -1, -1, -1, 0, 0, 0, 1, 1, 1 };

                var xKernel = new Mat(3, 3, MatType.CV_32FC1, x);
                var yKernel = new Mat(3, 3, MatType.CV_32FC1, y);

                // The full type, not only the depth, is saved so the final conversion restores the
                // image's original type.
                var depth = mat.Type();
                // Filtering into CV_32FC1 keeps negative responses, and Magnitude needs
                // floating-point inputs.
                using (var xResult = mat.Filter2D(MatType.CV_32FC1, xKernel, null, 0, BorderTypes.Default))
                using (var yResult = mat.Filter2D(MatType.CV_32FC1, yKernel, null, 0, BorderTypes.Default))
                {
                    Cv2.Magnitude(xResult, yResult, mat);
                    // Converting back saturates the magnitude. A sharp 0 to 255 vertical edge
                    // gives gx = 3 × 255 = 765 and gy = 0, which is stored as 255 in an 8-bit
                    // image.
                    mat.ConvertTo(mat, depth, 1, 0);
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error($"{nameof(OpenCvSharp)}.{nameof(PrewittFilter)} is error.", ex);
                throw;
            }
        }

        /// <summary>
        /// Uses this image's thresholded masks as watershed seeds and image as the surface to
        /// flood. This image is then replaced by a binary mask of the region grown from the
        /// upperThreshold seeds. image is expected to have this image's width and height, because
        /// the marker Mat is sized from this instance.
        /// </summary>
        public override void WaterShedCorrect(IImage image, double upperThreshold, double lowerThreshold)
        {
            Mat bk = null;
            try
            {
                var cvImage = image as OpenCvImage;
                // If image or either thresholded mask is not an OpenCvImage, the method returns
                // without changing this image.
                if (cvImage == null)
                {
                    return;
                }

                // memberImage holds the watershed markers: 0 for unknown pixels, 255 for
                // upperThreshold seeds and 1 for lowerThreshold seeds.
                using (var memberImage = new Mat(Height, Width, MatType.CV_8UC1, new Scalar(0)))
                using (var negativeImage = CreateThresholdedImage(upperThreshold))
                using (var positiveImage = CreateThresholdedImage(lowerThreshold, true))
                using (var negativeColorBaseImage = new Mat(Height, Width, MatType.CV_8UC1, new Scalar(255)))
                using (var positiveColorBaseImage = new Mat(Height, Width, MatType.CV_8UC1, new Scalar(1)))
                {
                    var negativeCvImage = negativeImage as OpenCvImage;
                    if (negativeCvImage == null)
                    {
                        return;
                    }

                    // Pixels selected by the upperThreshold mask become marker 255.
                    negativeColorBaseImage.CopyTo(memberImage, negativeCvImage.mat);

                    var positiveCvImage = positiveImage as OpenCvImage;
                    if (positiveCvImage == null)
                    {
                        return;
                    }

                    // Pixels selected by the lowerThreshold mask become marker 1, and this step
                    // overrides 255 wherever the two masks overlap.
                    positiveColorBaseImage.CopyTo(memberImage, positiveCvImage.mat);
                    // Watershed requires its markers as 32-bit signed integers.
                    memberImage.ConvertTo(memberImage, MatType.CV_32SC1);

                    // Watershed works on three-channel images, so other channel counts are flooded
                    // on a converted clone, leaving the caller's image unchanged.
                    if (cvImage.ChannelNum != 3)
                    {
                        using (var clone = cvImage.Clone())
                        {
                            clone.ConvertChannel(3);
                            var t = clone as OpenCvImage;
                            t?.mat.Watershed(memberImage);
                        }
                    }
                    else
                    {
                        cvImage.mat.Watershed(memberImage);
                    }

                    // After flooding, each pixel carries the label of the seed that reached it,
                    // with -1 on boundaries. Converting to 8-bit saturates -1 to 0 and keeps the
                    // labels 1 and 255.
                    memberImage.ConvertTo(memberImage, MatType.CV_8UC1);

                    bk = mat;
                    // The 1.5 threshold separates label 1 from label 255, so only the region
                    // flooded from the upperThreshold seeds becomes 255. Label-1 pixels and
                    // boundaries become 0.
                    mat = memberImage.Threshold(1.5, 255, ThresholdTypes.Binary);
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error($"{nameof(OpenCvSharp)}.{nameof(WaterShedCorrect)} is error.", ex);
                throw;
            }
            finally
            {
                if (!ReferenceEquals(bk, mat)) bk?.Dispose();
            }
        }

        /// <summary>
        /// Applies dst = |alpha·src + beta| with the result saturated to 8-bit. For alpha 1.5 and
        /// beta -20, a pixel of 100 becomes 130, and a pixel of 10 gives -5, which becomes 5
        /// through the absolute value.
        /// </summary>
        public override void ConvertBrightnessAndContrast(double alpha, double beta)
        {
            Mat bk = null;
            try
            {
                bk = mat;
                mat = mat.ConvertScaleAbs(alpha, beta);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error($"{nameof(OpenCvImage)}.{nameof(ConvertBrightnessAndContrast)} is error.", ex);
                throw;
            }
            finally
            {
                if (!ReferenceEquals(bk, mat)) bk?.Dispose();
            }
        }

        /// <summary>
        /// Run-length profile along X: the region is collapsed to one row, binarised, and described
        /// as alternating (0, gap width) and (1, blob width) pairs. threshold must lie in 0..1.
        /// </summary>
        public override IList<KeyValuePair<int, int>> GetBinaryFrequencyX(double threshold, Rectangle? rectangle = null)
        {
            if (threshold < 0 || threshold > 1)
            {
                throw new ArgumentOutOfRangeException($"'{nameof(threshold)}' is out of range.");
            }

            // Without a rectangle, the whole image is used. Only the right and bottom edges are
            // checked, so negative X or Y reaches Crop, which zero-pads the part outside the
            // image.
            if (rectangle == null)
            {
                rectangle = new Rectangle(0, 0, Width, Height);
            }
            else if (rectangle.Value.X + rectangle.Value.Width > Width ||
                   rectangle.Value.Y + rectangle.Value.Height > Height)
            {
                throw new ArgumentOutOfRangeException($"'{nameof(rectangle)}' is out of range.");
            }

            // The cropped image is owned here and disposed in the outer finally, whatever happens
            // below.
            var cropped = Crop(rectangle.Value.X, rectangle.Value.Y, rectangle.Value.Width, rectangle.Value.Height);

            try
            {
                // Resizing to cropped.Width × 1 reduces each column to a single value, so the runs
                // below are measured in source columns.
                using (var grayscale = cropped.CreateGrayscaledImage())
                using (var resized = grayscale.CreateResizedImage(cropped.Width, 1))
                using (var processed = resized.CreateThresholdedImage(threshold))
                {
                    var image = processed as OpenCvImage;
                    OpenCvImage imageForRelease = null;
                    // A thresholded result that is not an OpenCvImage is rebuilt from its bytes so
                    // GetConnectedComponetBlobs can run. Only that rebuilt copy is released in the
                    // inner finally.
                    if (image == null)
                    {
                        image = new OpenCvImage(processed.ToBytes());
                        imageForRelease = image;
                    }

                    IList<KeyValuePair<int, int>> result = new List<KeyValuePair<int, int>>();
                    try
                    {
                        // The runs follow the order in which the blobs are returned. Key 0 marks a
                        // gap run and key 1 a blob run.
                        var blobs = image.GetConnectedComponetBlobs(0.5);
                        if (blobs.Count > 0)
                        {
                            var firstBlob = blobs.First();
                            // A zero-width sentinel at X 0 plays the role of the previous blob for
                            // the first real blob, so the first gap is measured from the left
                            // edge.
                            IBlob last = new Blob { Area = 0, Rect = new Rectangle(0, 0, 0, firstBlob.Height), Threshold = 0.5 };
                            foreach (var blob in blobs)
                            {
                                // A blob starting at column 0 has no gap in front of it, so no
                                // zero-length gap entry is added.
                                if (blob.Left != 0)
                                {
                                    result.Add(new KeyValuePair<int, int>(0, blob.Left - last.Right));
                                }

                                result.Add(new KeyValuePair<int, int>(1, blob.Width));
                                last = blob;
                            }

                            // A trailing gap entry is added only when the last blob's Right does
                            // not reach the row width.
                            if (image.Width - last.Right != 0)
                            {
                                result.Add(new KeyValuePair<int, int>(0, image.Width - last.Right));
                            }
                        }
                        else
                        {
                            // With no blobs the whole row is one gap. A row 8 pixels wide gives a
                            // single pair (0, 8).
                            result.Add(new KeyValuePair<int, int>(0, image.Width));
                        }

                        return result;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Logger.Error($"{nameof(OpenCvImage)}.{nameof(GetBinaryFrequencyX)} is error.", ex);
                        throw;
                    }
                    finally
                    {
                        imageForRelease?.Dispose();
                    }
                }
            }
            finally
            {
                cropped?.Dispose();
            }
        }

        /// <summary>
        /// Returns one grayscale value per column of the region after collapsing it to a single
        /// row, read as bytes (0..255), so the list length equals the cropped width.
        /// </summary>
        public override IList<int> GetHistogramX(Rectangle? rectangle = null)
        {
            if (rectangle == null)
            {
                rectangle = new Rectangle(0, 0, Width, Height);
            }
            else if (rectangle.Value.X + rectangle.Value.Width > Width ||
                     rectangle.Value.Y + rectangle.Value.Height > Height)
            {
                throw new ArgumentOutOfRangeException($"'{nameof(rectangle)}' is out of range.");
            }

            var cropped = Crop(rectangle.Value.X, rectangle.Value.Y, rectangle.Value.Width, rectangle.Value.Height);

            try
            {
                using (var grayscale = cropped.CreateGrayscaledImage())
                using (var processed = grayscale.CreateResizedImage(cropped.Width, 1))
                {
                    var image = processed as OpenCvImage;
                    OpenCvImage imageForRelease = null;
                    if (image == null)
                    {
                        image = new OpenCvImage(processed.ToBytes(".bmp"));
                        imageForRelease = image;
                    }

                    IList<int> result = new List<int>();
                    try
                    {
                        // The loops run row by row over a one-row image, so the values appear in
                        // column order from left to right.
                        for (var i = 0; i < image.Height; ++i)
                        {
                            for (var j = 0; j < image.Width; ++j)
                            {
                                var value = image.mat.At<byte>(i, j);
                                result.Add(value);
                            }
                        }

                        return result;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Logger.Error($"{nameof(OpenCvImage)}.{nameof(GetHistogramX)} is error.", ex);
                        throw;
                    }
                    finally
                    {
                        imageForRelease?.Dispose();
                    }
                }
            }
            finally
            {
                cropped?.Dispose();
            }
        }

        /// <summary>
        /// Per-column binary profile: each column of the one-row thresholded region contributes 0
        /// (gap) or 1 (blob). The list is padded with zeros up to the row width.
        /// </summary>
        public override IList<int> GetBinaryHistogramX(double threshold, Rectangle? rectangle = null)
        {
            if (threshold < 0 || threshold > 1)
            {
                throw new ArgumentOutOfRangeException($"'{nameof(threshold)}' is out of range.");
            }

            if (rectangle == null)
            {
                rectangle = new Rectangle(0, 0, Width, Height);
            }
            else if (rectangle.Value.X + rectangle.Value.Width > Width ||
                   rectangle.Value.Y + rectangle.Value.Height > Height)
            {
                throw new ArgumentOutOfRangeException($"'{nameof(rectangle)}' is out of range.");
            }

            var cropped = Crop(rectangle.Value.X, rectangle.Value.Y, rectangle.Value.Width, rectangle.Value.Height);

            try
            {
                using (var grayscale = cropped.CreateGrayscaledImage())
                using (var resized = grayscale.CreateResizedImage(cropped.Width, 1))
                using (var processed = resized.CreateThresholdedImage(threshold))
                {
                    var image = processed as OpenCvImage;
                    OpenCvImage imageForRelease = null;
                    if (image == null)
                    {
                        image = new OpenCvImage(processed.ToBytes());
                        imageForRelease = image;
                    }

                    IList<int> result = new List<int>();
                    try
                    {
                        var blobs = image.GetConnectedComponetBlobs(0.5);
                        if (blobs.Count > 0)
                        {
                            // As in GetBinaryFrequencyX, a zero-width sentinel at X 0 stands in
                            // for the blob before the first one.
                            IBlob last = new Blob { Area = 0, Rect = new Rectangle(0, 0, 0, blobs.First().Height), Threshold = 0.5 };
                            foreach (var blob in blobs)
                            {
                                if (blob.Left != 0)
                                {
                                    // Gap columns are filled from just after the previous blob's
                                    // Right up to the column before this blob's Left.
                                    for (var i = last.Right + 1; i < blob.Left; ++i)
                                    {
                                        result.Add(0);
                                    }
                                }

                                // Blob columns are filled from Left to Right inclusive.
                                for (var i = blob.Left; i <= blob.Right;++i)
                                {
                                    result.Add(1);
                                }

                                last = blob;
                            }

                            if (image.Width - last.Right != 0)
                            {
                                // Trailing gap columns are added one at a time until the list
                                // length equals the row width.
                                while(image.Width != result.Count)
                                {
                                    result.Add(0);
                                }
                            }
                        }
                        else
                        {
                            // With no blobs every column is 0. A row 5 pixels wide gives [0, 0, 0,
                            // 0, 0].
                            for (var i = 0; i < image.Width; ++i)
                            {
                                result.Add(0);
                            }
                        }

                        return result;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Logger.Error($"{nameof(OpenCvImage)}.{nameof(GetBinaryFrequencyX)} is error.", ex);
                        throw;
                    }
                    finally
                    {
                        imageForRelease?.Dispose();
                    }
                }
            }
            finally
            {
                cropped?.Dispose();
            }
        }

        /// <summary>
        /// Returns an image of exactly width × height with the source type. Pixels outside the
        /// source stay zero, and the overlapping part is copied in at the matching offset. A
        /// rectangle may hang off any edge but must overlap the image.
        /// </summary>
        public override IImage Crop(int x, int y, int width, int height)
        {
            if (width <= 0)
            {
                throw new ArgumentOutOfRangeException($"'{nameof(width)}' is 0 or less.");
            }

            // x may equal Width, and y may equal Height below, since only strictly larger values
            // are rejected here.
            if (x > Width)
            {
                throw new ArgumentOutOfRangeException($"'{nameof(x)}' exceeds image width.");
            }

            if (x + width <= 0)
            {
                throw new ArgumentOutOfRangeException($"'{nameof(x)}' is out of range.");
            }

            if (height <= 0)
            {
                throw new ArgumentOutOfRangeException($"'{nameof(height)}' is 0 or less.");
            }

            if (y > Height)
            {
                throw new ArgumentOutOfRangeException($"'{nameof(y)}' exceeds image height.");
            }

            if (y + height <= 0)
            {
                throw new ArgumentOutOfRangeException($"'{nameof(y)}' is out of range.");
            }

            Mat result = null;
            try
            {
                // 左上
                var areaX = (x > 0) ? x : 0;
                var areaY = (y > 0) ? y : 0;

                // サイズ
                var areaWidth = width;
                // A negative x shortens the copied width by the part lying left of the image.
                // Crop(-10, 5, 30, 20) copies 20 columns.
                if (x < 0)
                {
                    areaWidth = width + x;
                }
                // The copied width is clipped at the right edge. With Width 100, Crop(90, 0, 30,
                // 1) copies 10 columns and leaves 20 zero columns.
                if (areaX + areaWidth > Width)
                {
                    areaWidth = Width - areaX;
                }

                var areaHeight = height;
                if (y < 0)
                {
                    areaHeight = height + y;
                }
                if (areaY + areaHeight > Height)
                {
                    areaHeight = Height - areaY;
                }

                // The overlap lands offset by the amount the rectangle starts before the image. In
                // the Crop(-10, 5, 30, 20) example it is written at column 10 and row 0 of the
                // result.
                var emptyX = (x > 0) ? 0 : -x;
                var emptyY = (y > 0) ? 0 : -y;

                // inner is a sub-matrix header over the source pixels, and disposing it leaves mat
                // intact.
                using (var inner = new Mat(mat, new Rect(areaX, areaY, areaWidth, areaHeight)))
                {
                    // The zero-filled result has the requested full size, so the padding is 0 in
                    // every channel.
                    result = (Mat)Mat.Zeros(height, width, mat.Type());
                    result[new Rect(emptyX, emptyY, areaWidth, areaHeight)] = inner;
                    var image = new OpenCvImage(result);
                    // Once the new image owns the Mat, result is cleared so the catch block cannot
                    // dispose a Mat that has already been handed out.
                    result = null;
                    return image;
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error($"{nameof(OpenCvImage)}.{nameof(Crop)} is error.", ex);
                result?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Delegates to the coordinate overload, so the same range rules and zero padding apply.
        /// </summary>
        public override IImage Crop(Rectangle rectangle)
        {
            return Crop(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }
    }
}
