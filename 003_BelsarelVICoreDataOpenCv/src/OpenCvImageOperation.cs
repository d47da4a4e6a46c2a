/*
 * Thresholding, bitwise combination, blob extraction and contour filling for an image whose pixels
 * are held in the OpenCvSharp Mat field mat. Most operations come in pairs: a Create… or …Image
 * method builds a new OpenCvImage around a fresh Mat, and the matching in-place method calls it
 * and swaps that Mat into this instance, disposing the old one. Fixed threshold levels are
 * fractions of the element's full range, scaled by a top value derived from ElemSize1. Blob
 * methods threshold an image, label its connected components with Cv2.ConnectedComponentsEx, skip
 * the background entry at index 0, and then filter, merge, crop or repaint the components.
 * Failures are logged through LogManager and rethrown, after any Mat or image built so far has
 * been disposed.
 */
using Belsarel.VI.Core.Logging;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Belsarel.VI.Core.Data.OpenCv
{
    public partial class OpenCvImage
    {
        /// <summary>
        /// 二値化する。
        /// </summary>
        /// <param name="threshold">閾値。0.0～1.0。</param>
        /// <param name="inverse">白黒反転させるか。</param>
        public override void Threshold(double threshold, bool inverse)
        {
            // The thresholded copy is built first, so a failure while thresholding leaves this
            // image's current Mat untouched.
            using (var image = CreateThresholdedImage(threshold, inverse) as OpenCvImage)
            {
                Mat? temp = null;
                try
                {
                    // The new Mat is moved out of the wrapper and image.mat is set to null, so
                    // disposing the wrapper at the end of the using block does not release the Mat
                    // this instance now holds; the previous Mat is released in the finally block.
                    temp = mat;
                    mat = image.mat;
                    image.mat = null;
                }
                finally
                {
                    temp?.Dispose();
                }
            }
        }

        /// <summary>
        /// 二値化する。
        /// </summary>
        /// <param name="threshold">閾値。0.0～1.0。</param>
        /// <param name="inverse">白黒反転させるか。</param>
        /// <returns>二値化イメージ。</returns>
        public override IImage? CreateThresholdedImage(double threshold, bool inverse)
        {
            // ElemSize1 is treated as bytes per channel element. With 1 byte, bits is 8 and
            // topValue is 255, so threshold 0.5 becomes a cut level of 127.5 and passing pixels
            // are set to 255.
            var bits = ElemSize1 * 8;
            var topValue = (int)Math.Pow(2, bits) - 1;
            var value = threshold * topValue;

            Mat? dest = null;
            try
            {
                dest = new Mat();
                // Binary sets pixels above value to topValue and all others to 0; BinaryInv does
                // the reverse.
                if (inverse)
                {
                    Cv2.Threshold(mat, dest, value, topValue, OpenCvSharp.ThresholdTypes.BinaryInv);
                }
                else
                {
                    Cv2.Threshold(mat, dest, value, topValue, OpenCvSharp.ThresholdTypes.Binary);
                }

                var result = new OpenCvImage(dest);
                // Once the Mat is wrapped, dest is cleared, so the catch block only disposes a Mat
                // that no OpenCvImage has taken over.
                dest = null;
                return result;
            }
            catch (Exception)
            {
                dest?.Dispose();
                throw;
            }
        }

        public override void ThresholdAuto(bool inverse)
        {
            // Otsu thresholding here accepts only single-channel images; any other channel count
            // is logged and rejected before the Mat is touched.
            if (ChannelNum != 1)
            {
                LogManager.Logger.Error(DataI18NTable.SingleChannelOnly, null);
                throw new Exception();
            }

            var bits = ElemSize1 * 8;
            var topValue = (int)Math.Pow(2, bits) - 1;

            try
            {
                // With the Otsu flag, OpenCV computes the cut level from the histogram, so the 128
                // passed here is ignored. Source and destination are the same Mat, so the pixels
                // are overwritten in place.
                if (inverse)
                {
                    Cv2.Threshold(mat, mat, 128, topValue, OpenCvSharp.ThresholdTypes.Otsu | OpenCvSharp.ThresholdTypes.BinaryInv);
                }
                else
                {
                    Cv2.Threshold(mat, mat, 128, topValue, OpenCvSharp.ThresholdTypes.Otsu | OpenCvSharp.ThresholdTypes.Binary);
                }
            }
            catch (Exception ex)
            {
                // Any OpenCV error is logged with the threshold-failure message and then rethrown
                // unchanged.
                LogManager.Logger.Error(DataI18NTable.FailedObtainingThresholdValue, ex);
                throw;
            }
        }

        public override IImage? CreateThresholdedImageAuto(bool inverse)
        {
            // Same channel check and Otsu call as ThresholdAuto, but the output goes into a new
            // Mat and is returned as a separate image, so this one stays unchanged.
            if (ChannelNum != 1)
            {
                LogManager.Logger.Error(DataI18NTable.SingleChannelOnly, null);
                throw new Exception();
            }

            var bits = ElemSize1 * 8;
            var topValue = (int)Math.Pow(2, bits) - 1;

            Mat? dest = null;
            try
            {
                dest = new Mat();
                if (inverse)
                {
                    Cv2.Threshold(mat, dest, 128, topValue, OpenCvSharp.ThresholdTypes.Otsu | OpenCvSharp.ThresholdTypes.BinaryInv);
                }
                else
                {
                    Cv2.Threshold(mat, dest, 128, topValue, OpenCvSharp.ThresholdTypes.Otsu | OpenCvSharp.ThresholdTypes.Binary);
                }

                var result = new OpenCvImage(dest);
                dest = null;
                return result;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(DataI18NTable.FailedObtainingThresholdValue, ex);
                dest?.Dispose();
                throw;
            }
        }

        public override void AdaptiveThreshold(AdaptiveThresholdType adaptiveThresholdType, bool inverse, int blockSize, double c)
        {
            // Only single-channel images are accepted; others are logged and rejected.
            if (ChannelNum != 1)
            {
                LogManager.Logger.Error(DataI18NTable.SingleChannelOnly, null);
                throw new Exception();
            }

            var bits = ElemSize1 * 8;
            var topValue = (int)Math.Pow(2, bits) - 1;

            try
            {
                // Any adaptiveThresholdType other than Mean maps to the Gaussian-weighted method.
                // blockSize is the odd neighbourhood size OpenCV requires, and c is subtracted
                // from the local mean before each pixel is compared with it.
                var thresholdType = inverse ? OpenCvSharp.ThresholdTypes.BinaryInv : OpenCvSharp.ThresholdTypes.Binary;
                var adaptiveThresholdMethod = adaptiveThresholdType == Belsarel.VI.Core.Data.AdaptiveThresholdType.Mean ? OpenCvSharp.AdaptiveThresholdTypes.MeanC : OpenCvSharp.AdaptiveThresholdTypes.GaussianC;
                // The result is written back into mat in place, with passing pixels set to
                // topValue.
                Cv2.AdaptiveThreshold(mat, mat, topValue, adaptiveThresholdMethod, thresholdType, blockSize, c);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(DataI18NTable.FailedAdaptiveThreshold, ex);
                throw;
            }
        }

        public override IImage? CreateAdaptiveThresholdedImage(AdaptiveThresholdType adaptiveThresholdType, bool inverse, int blockSize, double c)
        {
            if (ChannelNum != 1)
            {
                LogManager.Logger.Error(DataI18NTable.SingleChannelOnly, null);
                throw new Exception();
            }

            var bits = ElemSize1 * 8;
            var topValue = (int)Math.Pow(2, bits) - 1;

            Mat? dest = null;
            try
            {
                dest = new Mat();
                var thresholdType = inverse ? OpenCvSharp.ThresholdTypes.BinaryInv : OpenCvSharp.ThresholdTypes.Binary;
                var adaptiveThresholdMethod = adaptiveThresholdType == Belsarel.VI.Core.Data.AdaptiveThresholdType.Mean ? OpenCvSharp.AdaptiveThresholdTypes.MeanC : OpenCvSharp.AdaptiveThresholdTypes.GaussianC;
                // Same mapping as AdaptiveThreshold, but into a fresh Mat, so the source image
                // keeps its pixels.
                Cv2.AdaptiveThreshold(mat, dest, topValue, adaptiveThresholdMethod, thresholdType, blockSize, c);
                var result = new OpenCvImage(dest);
                dest = null;
                return result;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(DataI18NTable.FailedAdaptiveThreshold, ex);
                dest?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// 自身とのビット積、または右辺のイメージとのビット積をとる。
        /// </summary>
        /// <param name="right">右辺のイメージ。</param>
        /// <param name="mask">マスクイメージ。</param>
        public override void BitwiseAnd(IImage right, IImage? mask = null)
        {
            // Same swap as in Threshold: the combined Mat replaces this image's Mat and the old
            // one is disposed, while nulling image.mat stops the using declaration from releasing
            // the adopted Mat.
            using var image = BitwiseAndImage(right, mask);
            Mat? temp = null;
            try
            {
                temp = mat;
                mat = image.mat;
                image.mat = null;
            }
            finally
            {
                temp?.Dispose();
            }
        }

        /// <summary>
        /// 自身とのビット和、または右辺のイメージとのビット和をとる。
        /// </summary>
        /// <param name="right">右辺のイメージ。</param>
        public override void BitwiseOR(IImage right)
        {
            // Follows the BitwiseAnd swap, using the Mat produced by BitwiseOrImage.
            using var image = BitwiseOrImage(right);
            Mat? temp = null;
            try
            {
                temp = mat;
                mat = image.mat;
                image.mat = null;
            }
            finally
            {
                temp?.Dispose();
            }
        }

        /// <summary>
        /// 自身とのビット排他、または右辺のイメージとのビット排他をとる。
        /// </summary>
        /// <param name="right">右辺のイメージ。</param>
        public override void BitwiseXOR(IImage right)
        {
            // Follows the BitwiseAnd swap, using the Mat produced by BitwiseXorImage.
            using var image = BitwiseXorImage(right);
            Mat? temp = null;
            try
            {
                temp = mat;
                mat = image.mat;
                image.mat = null;
            }
            finally
            {
                temp?.Dispose();
            }
        }

        /// <summary>
        /// ビット反転させる。
        /// </summary>
        public override void BitwiseNot()
        {
            // Follows the BitwiseAnd swap, using the Mat produced by BitwiseNotImage.
            using var image = BitwiseNotImage();
            Mat? temp = null;
            try
            {
                temp = mat;
                mat = image.mat;
                image.mat = null;
            }
            finally
            {
                temp?.Dispose();
            }
        }

        public override IImage GetBlobImage(IBlob blob)
        {
            if (blob == null)
            {
                throw new ArgumentNullException(DataI18NTable.blob);
            }

            // Starts from a zero-filled image of this image's size. Only the matched component is
            // painted into it, so if no component matches, the result stays all zero.
            var imageResult = CreateZeroedImage();
            using var imageCrop = Crop(blob.Left, blob.Top, blob.Width, blob.Height);
            // The crop is thresholded again at the level stored in the blob, so the same
            // components reappear in crop coordinates.
            using var image = imageCrop.CreateThresholdedImage(blob.Threshold, false);

            OpenCvImage? convertedImage = null;
            // When thresholding returns another IImage type, it is converted to an OpenCvImage
            // through PNG bytes. Only that converted copy is disposed in finally, because image
            // itself belongs to its using declaration.
            if (!(image is OpenCvImage indexImage))
            {
                indexImage = new OpenCvImage(image.ToBytes(DataI18NTable.Png));
                convertedImage = indexImage;
            }

            try
            {
                // index counts from 1, in step with the skipped background entry, so it equals the
                // label of the current component that FilterByLabel extracts.
                var index = 0;
                var labelsEx = Cv2.ConnectedComponentsEx(indexImage.mat);
                var blobs = labelsEx.Blobs.Skip(1); // 0番目はダミーなので飛ばす。

                foreach (var b in blobs)
                {
                    index++;
                    // A component is identified only by equal pixel area; the first one in label
                    // order with the blob's area is used, and the loop stops there.
                    if (b.Area == blob.Area)
                    {
                        var blobMat = new Mat();
                        labelsEx.FilterByLabel(indexImage.mat, blobMat, index);
                        var blobImage = new OpenCvImage(blobMat);
                        // blobImage has the crop's size, so it goes back at the crop's top-left
                        // corner.
                        imageResult.PasteImage(blobImage, blob.Left, blob.Top);
                        blobMat?.Dispose();
                        blobImage.Dispose();
                        break;
                    }
                }
            }
            finally
            {
                convertedImage?.Dispose();
            }

            return imageResult;
        }

        private Rectangle ComputeBlobRect(IBlob blob, int offsetX, int offsetY, bool center)
        {
            // The rectangle starts at the offset and is shifted so that a blob.Width by
            // blob.Height box is centred on the blob's Centroid when center is true, or on its
            // Center otherwise. For example, offsetX 5, Width 10 and Centroid.X 25 give X = 5 + 20
            // = 25.
            var rect = new Rectangle(offsetX, offsetY, blob.Width, blob.Height);
            if (center)
            {
                rect.X += (int)(blob.Centroid.X - blob.Width * 0.5);
                rect.Y += (int)(blob.Centroid.Y - blob.Height * 0.5);
            }
            else
            {
                rect.X += (int)(blob.Center.X - blob.Width * 0.5);
                rect.Y += (int)(blob.Center.Y - blob.Height * 0.5);
            }

            return rect;
        }

        /// <summary>
        /// 矩形が画像範囲内に収まっているか。
        /// </summary>
        /// <param name="rect">矩形領域。</param>
        /// <returns>画像範囲内に収まっていればtrue。さもなければfalse。</returns>
        private bool IsWithinImage(Rectangle rect)
        {
            // Each test rejects a rectangle that has no size or that lies wholly to one side of
            // the image. A rectangle that only partly overlaps the image returns true and is
            // passed on as it is.
            if (rect.Width <= 0)
            {
                return false;
            }

            if (rect.X > Width)
            {
                return false;
            }

            if (rect.X + rect.Width <= 0)
            {
                return false;
            }

            if (rect.Height <= 0)
            {
                return false;
            }

            if (rect.Y > Height)
            {
                return false;
            }

            if (rect.Y + rect.Height <= 0)
            {
                return false;
            }

            return true;
        }

        public override IDictionary<IImage, Rectangle> CropConnectedComponetRects(IImage scoreMap, double threshold, int width, int height, int minSize = 0, int maxSize = -1, bool centroid = false, int offsetX = 0, int offsetY = 0, int minArea = 0, int maxArea = -1, double overlappingLimit = 1.0)
        {
            // width and height fix the size of every output crop and must be positive;
            // overlappingLimit must lie in 0..1.
            if (scoreMap == null)
            {
                throw new ArgumentNullException(nameof(scoreMap));
            }

            if (width <= 0)
            {
                throw new ArgumentOutOfRangeException(DataI18NTable.PlusValue17);
            }

            if (height <= 0)
            {
                throw new ArgumentOutOfRangeException(DataI18NTable.PlusValue15);
            }

            if (overlappingLimit < 0)
            {
                throw new ArgumentOutOfRangeException(DataI18NTable.OverlappingLimit);
            }

            if (overlappingLimit > 1)
            {
                throw new ArgumentOutOfRangeException(DataI18NTable.OverlappingLimit);
            }

            // The score map, not this image, is thresholded and labelled, and its coordinates are
            // then used to crop this image, so both are treated as sharing one pixel grid.
            using var image = scoreMap.CreateThresholdedImage(threshold, false);

            OpenCvImage? convertedImage = null;
            if (!(image is OpenCvImage indexImage))
            {
                indexImage = new OpenCvImage(image.ToBytes(DataI18NTable.Png));
                convertedImage = indexImage;
            }

            var result = new Dictionary<IImage, Rectangle>();
            try
            {
                var labelsEx = Cv2.ConnectedComponentsEx(indexImage.mat);

                var blobs = new List<IBlob>();
                foreach (var b in labelsEx.Blobs.Skip(1)) // 0番目はダミーなので飛ばす。
                {
                    // minSize is compared with the longer side and maxSize with the shorter side,
                    // and a maxSize or maxArea of zero or less means no upper limit. For example,
                    // a 5×20 component passes minSize 10 (20 ≥ 10) and maxSize 15 (5 ≤ 15).
                    if (Math.Max(b.Width, b.Height) < minSize)
                    {
                        continue;
                    }

                    if (maxSize > 0 && Math.Min(b.Width, b.Height) > maxSize)
                    {
                        continue;
                    }

                    if (b.Area < minArea)
                    {
                        continue;
                    }

                    if (maxArea > 0 && b.Area > maxArea)
                    {
                        continue;
                    }

                    // Each kept component becomes a Blob that records the threshold, the same
                    // field GetBlobImage reads back to rebuild a component's mask.
                    blobs.Add(new Blob
                    {
                        Area = b.Area,
                        Centroid = new PointD(b.Centroid.X, b.Centroid.Y),
                        Label = b.Label,
                        Rect = new Rectangle(b.Rect.X, b.Rect.Y, b.Width, b.Height),
                        Threshold = threshold,
                    });
                }

                // 重なっているBLOBは統合する。
                if (overlappingLimit < 1)
                {
                    // Merging runs only for a limit below 1, so with the default 1.0 every kept
                    // component stays separate.
                    var blobList = new BlobList(blobs);
                    blobList.MergeBlobs(overlappingLimit);
                    blobs = blobList.Blobs.ToList();
                }

                // 矩形領域を求める。この時点でイメージ範囲を超えている可能性がある。
                foreach (var blob in blobs)
                {
                    // For Blob instances the bounding box is replaced by a width × height
                    // rectangle anchored at the component's top-left corner, so the caller fixes
                    // the crop size rather than the component; other IBlob types keep their own
                    // Rect.
                    if (blob is Blob newBlob)
                    {
                        var rect = new Rectangle(new System.Drawing.Point(blob.Left, blob.Top), new System.Drawing.Size(width, height));
                        newBlob.Rect = rect;
                    }

                    // offsetX and offsetY shift every crop by the same amount relative to the blob
                    // position.
                    var r = ComputeBlobRect(blob, offsetX, offsetY, centroid);

                    // 画像範囲外ならBLOBを取得してはならない。
                    if (!IsWithinImage(r))
                    {
                        continue;
                    }

                    result.Add(Crop(r), r);
                }

                return result;
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(DataI18NTable.FailedGettingBitmaps, e);
                // On failure, every crop already added is disposed before the exception is
                // rethrown, so the caller never receives images it would have to release.
                foreach (var key in result.Keys)
                {
                    key.Dispose();
                }

                throw;
            }
            finally
            {
                convertedImage?.Dispose();
            }
        }

        public override IDictionary<IImage, Rectangle> CropConnectedComponetRects(IImage scoreMap, double threshold, bool? onlyMaxArea = null)
        {
            if (scoreMap == null)
            {
                throw new ArgumentNullException(nameof(scoreMap));
            }

            using var image = scoreMap.CreateThresholdedImage(threshold, false);

            OpenCvImage? convertedImage = null;
            if (!(image is OpenCvImage indexImage))
            {
                indexImage = new OpenCvImage(image.ToBytes(DataI18NTable.Png));
                convertedImage = indexImage;
            }

            var result = new Dictionary<IImage, Rectangle>();
            try
            {
                var labelsEx = Cv2.ConnectedComponentsEx(indexImage.mat);
                // null returns every component whose box ends within this image's width and
                // height; true keeps only the largest-area component, and false only the smallest.
                if (onlyMaxArea == null)
                {
                    foreach (var blob in labelsEx.Blobs.Skip(1))
                    {
                        var rect = new Rectangle();
                        rect.Width = blob.Width;
                        rect.Height = blob.Height;
                        rect.X = blob.Left;
                        rect.Y = blob.Top;

                        if (Width >= rect.X + rect.Width && Height >= rect.Y + rect.Height)
                        {
                            result.Add(Crop(rect.X, rect.Y, rect.Width, rect.Height), rect);
                        }
                    }
                }
                else
                {
                    // A count above 1 means at least one component exists besides the background
                    // entry; otherwise an empty dictionary is returned.
                    if (labelsEx.Blobs.Count > 1)
                    {
                        OpenCvSharp.ConnectedComponents.Blob buf;
                        if (onlyMaxArea.Value)
                        {
                            // On equal areas, the component earliest in label order wins, because
                            // OrderBy and OrderByDescending are stable sorts.
                            buf = labelsEx.Blobs.Skip(1).OrderByDescending(b => b.Area).First();
                        }
                        else
                        {
                            buf = labelsEx.Blobs.Skip(1).OrderBy(b => b.Area).First();
                        }

                        var rect = new Rectangle();
                        rect.Width = buf.Width;
                        rect.Height = buf.Height;
                        rect.X = buf.Left;
                        rect.Y = buf.Top;

                        result.Add(Crop(rect.X, rect.Y, rect.Width, rect.Height), rect);
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(DataI18NTable.FailedGettingBitmaps, e);
                foreach (var key in result.Keys)
                {
                    key.Dispose();
                }

                throw;
            }
            finally
            {
                convertedImage?.Dispose();
            }
        }

        /// <summary>
        /// 連結成分のbBoxを持つBlobインスタンスのリストを返す。
        /// </summary>
        public override IList<IBlob> GetConnectedComponetBlobs(double? threshold = null)
        {
            OpenCvImage? imageBase = null;
            OpenCvImage? thresholdedImage = null;

            try
            {
                // With a threshold, labelling runs on a thresholded copy. Without one, this
                // image's Mat is labelled as it stands, and OpenCV counts every nonzero pixel as
                // foreground.
                if (threshold.HasValue)
                {
                    thresholdedImage = CreateThresholdedImage(threshold.Value, false) as OpenCvImage;
                    imageBase = thresholdedImage;
                }
                else
                {
                    imageBase = this;
                }

                var result = new List<IBlob>();
                try
                {
                    var labelsEx = Cv2.ConnectedComponentsEx(imageBase.mat);
                    foreach (var blob in labelsEx.Blobs.Skip(1))
                    {
                        // The background entry is skipped, and Threshold records 0 when no
                        // threshold was given.
                        result.Add(new Blob
                        {
                            Area = blob.Area,
                            Centroid = new PointD(blob.Centroid.X, blob.Centroid.Y),
                            Label = blob.Label,
                            Rect = new Rectangle(blob.Rect.X, blob.Rect.Y, blob.Width, blob.Height),
                            Threshold = (double)(threshold ?? 0),
                        });
                    }

                    return result;
                }
                catch (Exception e)
                {
                    LogManager.Logger.Error(DataI18NTable.FailedObtainingConnectionComponent, e);
                    throw;
                }
            }
            finally
            {
                // Only the thresholded copy is disposed; when imageBase is this image, nothing is
                // released.
                thresholdedImage?.Dispose();
            }
        }

        /// <summary>
        /// 指定した面積範囲の領域のみを塗りつぶす。
        /// </summary>
        /// <param name="minArea">最小面積</param>
        /// <param name="maxArea">最大面積</param>
        public override void FillContours(int minArea, int maxArea)
        {
            var contours = Array.Empty<Mat>();
            try
            {
                using var result = new Mat();

                // Only outer contours are found, and each is drawn with thickness -1, so a
                // qualifying region is filled solid white, including any holes inside it.
                mat.FindContours(out contours, result, RetrievalModes.External, ContourApproximationModes.ApproxNone);
                // Areas are truncated to int and compared strictly, so a contour whose area equals
                // minArea or maxArea is not filled. The filter is lazy and runs inside
                // DrawContours, before the finally block disposes the contour Mats.
                var countourFitleredList = contours.Where(c => (int)c.ContourArea() > minArea && (int)c.ContourArea() < maxArea);
                Cv2.DrawContours(mat, countourFitleredList, -1, Scalar.White, -1);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(DataI18NTable.SmoothingError, ex);
                throw;
            }
            finally
            {
                foreach (var contour in contours)
                {
                    contour?.Dispose();
                }
            }
        }

        /// <summary>
        /// 指定した面積範囲の領域のみを塗りつぶして新規のImageインスタンスを返す。
        /// </summary>
        /// <param name="minArea">最小面積</param>
        /// <param name="maxArea">最大面積</param>
        public override IImage CreateFilledContours(int minArea, int maxArea)
        {
            var contours = Array.Empty<Mat>();
            try
            {
                // The output is a new zero-filled gray image of this image's size; this image's
                // pixels are only read.
                var result = CreateGrayRectangle(Width, Height, 0);
                using var hierarchy = new Mat();
                mat.FindContours(out contours, hierarchy, RetrievalModes.External, ContourApproximationModes.ApproxNone);
                var countourFitleredList = contours.Where(c => (int)c.ContourArea() > minArea && (int)c.ContourArea() < maxArea);
                // A result that is not an OpenCvImage has no Mat to draw into, so it is rejected.
                if (!(result is OpenCvImage newImage))
                {
                    throw new Exception();
                }

                Cv2.DrawContours(newImage.mat, countourFitleredList, -1, Scalar.White, -1);
                return result;
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(DataI18NTable.SmoothingError, e);
                throw;
            }
            finally
            {
                foreach (var contour in contours)
                {
                    contour?.Dispose();
                }
            }
        }

        /// <summary>
        /// 指定面積以上の領域のみを指定値で二値化する。
        /// </summary>
        /// <param name="threshold">閾値。0.0～1.0。</param>
        /// <param name="settingValue">設定値。0～255。</param>
        /// <param name="minArea">最小面積</param>
        public override void ThresholdBlob(double threshold, int settingValue, int minArea = 0)
        {
            // threshold must lie in 0..1 and settingValue in 0..255. A minArea of zero or less
            // returns without changing the image.
            if (threshold < 0 || threshold > 1)
            {
                throw new ArgumentOutOfRangeException(nameof(threshold));
            }

            if (settingValue < 0 || settingValue > 255)
            {
                throw new ArgumentOutOfRangeException(nameof(settingValue));
            }

            if (minArea <= 0)
            {
                return;
            }

            OpenCvImage? thresholdedImage = null;
            OpenCvImage? maskImage = null;
            try
            {
                using (var image = CreateThresholdedImage(threshold, false))
                {
                    thresholdedImage = image as OpenCvImage;
                    var labelsEx = Cv2.ConnectedComponentsEx(thresholdedImage.mat);
                    // Components are selected by area alone, at or above minArea; if none qualify,
                    // the image is left unchanged.
                    var targets = labelsEx.Blobs.Where(b => b.Area >= minArea);
                    if (!targets.Any())
                    {
                        return;
                    }

                    using (var blobsImage = CreateZeroedImage())
                    {
                        var bits = ElemSize1 * 8;
                        var topValue = (int)Math.Pow(2, bits) - 1;

                        // Each selected component's pixels are extracted with FilterByLabel and
                        // ORed into blobsImage, which ends up holding the union of all selected
                        // components.
                        foreach (var blob in targets)
                        {
                            var blobMat = new Mat();
                            labelsEx.FilterByLabel(thresholdedImage.mat, blobMat, blob.Label);
                            using (var blobImage = new OpenCvImage(blobMat))
                            {
                                blobsImage.BitwiseOR(blobImage);
                            }
                        }

                        using (var copy = blobsImage.Clone())
                        {
                            maskImage = copy as OpenCvImage;
                            // Pixels of the union above half of topValue (127 for 8-bit elements)
                            // become settingValue, and all others become 0.
                            using (var binary = maskImage.mat.Threshold(topValue / 2, settingValue, OpenCvSharp.ThresholdTypes.Binary))
                            using (var binaryImage = new OpenCvImage(binary))
                            {
                                // The binary values are pasted at the origin, with blobsImage
                                // passed as the mask argument of PasteImage.
                                PasteImage(binaryImage, 0, 0, blobsImage);
                            }
                        }
                    }
                }
            }
            finally
            {
                // The clone held in maskImage is released here, after the paste has finished.
                thresholdedImage?.Dispose();
                maskImage?.Dispose();
            }
        }
    }
}
