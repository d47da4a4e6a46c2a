/*
 * Wraps an OpenCV matrix held in `mat` and provides thresholding, connected-component blob
 * extraction and cropping, contour filling, and per-pixel bitwise and arithmetic operations on it.
 * The threshold methods turn a fraction into a pixel value by scaling it to the largest value one
 * channel can hold, worked out from ElemSize1. Their binary output feeds ComputeBlobs, whose
 * labelled blobs CropConnectedComponetRects, GetConnectedComponetBlobs and the contour-style
 * ThresholdBlob filter, merge or mask. Methods without a Create prefix overwrite `mat`. The Create
 * methods wrap a fresh Mat in a new OpenCvImage and then null their local reference, so the catch
 * block disposes that Mat only if wrapping it failed. When an argument image is not an
 * OpenCvImage, several methods rebuild it from ToBytes into a temporary image and dispose that
 * copy in finally.
 */
using Belsarel.VI.Core.Logging;
using OpenCvSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CvScalar = OpenCvSharp.Scalar;

namespace Belsarel.VI.Core.Data.OpenCv
{
    public partial class OpenCvImage : Image
    {
        /// <summary>
        /// Binarizes scoreMap at threshold, labels its 8-connected blobs, filters them by side
        /// length and area, optionally merges overlapping ones, and crops regions of this image at
        /// the blob positions. minSize is compared with the longer side and maxSize with the
        /// shorter. For example, a 12×5 blob passes minSize 10 because its longer side is 12, but
        /// fails maxSize 4 because its shorter side is 5. The caller owns the returned crop images.
        /// </summary>
        public override IDictionary<IImage, Rectangle> CropConnectedComponetRects(IImage scoreMap, double threshold,
                                                                                  int width, int height, // 裁剪出来的小图宽高
                                                                                  int minSize = 0, // 最长边的最小长度
                                                                                  int maxSize = -1, // 最短边的最大长度
                                                                                  bool centroid = false,
                                                                                  int offsetX = 0, int offsetY = 0,
                                                                                  int minArea = 0, // 面积的最小值
                                                                                  int maxArea = -1, // 面积的最大值
                                                                                  double overlappingLimit = 1
                                                                                  )
        {
            if (scoreMap is null)
            {
                throw new ArgumentNullException(nameof(scoreMap));
            }
            if (width <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(width));
            }
            if (height <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(height));
            }
            // A limit of exactly 1 skips merging, and any smaller value in range turns merging on
            // further down.
            if (overlappingLimit < 0 || overlappingLimit > 1)
            {
                throw new ArgumentOutOfRangeException(nameof(overlappingLimit));
            }

            // 根据阈值二值化得分图
            using (IImage binaryMap = scoreMap.CreateThresholdedImage(threshold, false))
            {
                // If the thresholded result is not an OpenCvImage it is rebuilt from its bytes,
                // and tempImage marks that copy so finally disposes only the copy, while the using
                // block disposes binaryMap.
                OpenCvImage binaryMapImage = binaryMap as OpenCvImage;
                OpenCvImage tempImage = null;
                if (binaryMapImage is null)
                {
                    binaryMapImage = new OpenCvImage(binaryMap.ToBytes());
                    tempImage = binaryMapImage;
                }


                Dictionary<IImage, Rectangle> smallBlobImgMap = new Dictionary<IImage, Rectangle>();
                try
                {
                    // 连通域
                    IList<IBlob> blobs = ComputeBlobs(binaryMapImage.mat, threshold, PixelConnectivity.Connectivity8);

                    // 第一遍筛选：大小筛选和面积筛选
                    List<IBlob> filteredBlobs = new List<IBlob>();
                    // Blob coordinates come from scoreMap's binary image and are used unchanged to
                    // crop this image.
                    foreach (IBlob curBlob in blobs)
                    {
                        // 根据最长边和最短边筛选
                        if (Math.Max(curBlob.Width, curBlob.Height) < minSize)
                        {
                            continue;
                        }
                        // A maxSize of zero or less, such as the default -1, turns off the upper
                        // side-length limit.
                        if (maxSize > 0 && Math.Min(curBlob.Width, curBlob.Height) > maxSize)
                        {
                            continue;
                        }

                        // 根据面积筛选
                        if(curBlob.Area < minArea)
                        {
                            continue;
                        }
                        // A maxArea of zero or less turns off the upper area limit, and the
                        // default minArea of 0 rejects nothing.
                        if(maxArea > 0 && curBlob.Area > maxArea)
                        {
                            continue;
                        }

                        // Each kept blob is copied into a new Blob that records the threshold, and
                        // the crop loop below may overwrite that copy's Rect.
                        filteredBlobs.Add(new Blob()
                        {
                            Area = curBlob.Area,
                            Centroid = new PointD(curBlob.Centroid.X, curBlob.Centroid.Y),
                            Label = curBlob.Label,
                            Rect = new Rectangle(curBlob.Rect.X, curBlob.Rect.Y, curBlob.Width, curBlob.Height),
                            Threshold = threshold
                        });
                    }

                    // Merging runs only on blobs that passed the filters, and the merged set from
                    // BlobList replaces the list.
                    if (overlappingLimit < 1)
                    {
                        BlobList blobList = new BlobList(filteredBlobs);
                        blobList.MergeBlobs(overlappingLimit);
                        filteredBlobs = blobList.Blobs.ToList();
                    }

                    // 裁剪子区域
                    foreach (IBlob smallBlob in filteredBlobs)
                    {
                        // For Blob instances the rectangle is resized to the requested
                        // width×height and kept anchored at the blob's top-left corner. For
                        // example, a 7×9 blob at (40,30) with width and height 32 becomes
                        // (40,30,32,32), so every crop has the same size whatever the blob's size.
                        if (smallBlob is Blob blob)
                        {
                            blob.Rect = new Rectangle(new System.Drawing.Point(smallBlob.Left, smallBlob.Top), new System.Drawing.Size(width, height));
                        }
                        // The final rectangle comes from GetBlobBounds, given the offsets and the
                        // centroid flag, and only rectangles for which IntersectsImageBounds holds
                        // are cropped.
                        Rectangle imgRect = GetBlobBounds(smallBlob, offsetX, offsetY, centroid);

                        if (IntersectsImageBounds(imgRect))
                        {
                            // The crop image is the key and the rectangle it was cut from is the
                            // value.
                            smallBlobImgMap.Add(Crop(imgRect), imgRect);
                        }

                    }

                    return smallBlobImgMap;
                }
                catch (Exception ex)
                {
                    // On any failure, every crop made so far is disposed before rethrowing, so the
                    // caller receives either the full dictionary or no images at all.
                    LogManager.Logger.Error("OpenCvImage.CropConnectedComponetRects()", ex);
                    foreach (IImage img in smallBlobImgMap.Keys)
                    {
                        img.Dispose();
                    }
                    throw;
                }
                finally
                {
                    tempImage?.Dispose();
                }
            }
        }

        /// <summary>
        /// Works without size, area or merge filtering. When onlyMaxArea is null, every blob is
        /// cropped at its own bounding box if that box fits inside this image. When it is true or
        /// false, only the largest or smallest blob is cropped, without the bounds check.
        /// </summary>
        [Obsolete]
        public override IDictionary<IImage, Rectangle> CropConnectedComponetRects(IImage scoreMap, double threshold, bool? onlyMaxArea = null)
        {
            if(scoreMap == null)
            {
                throw new ArgumentNullException(nameof(scoreMap));
            }

            // 根据阈值二值化得分图
            using (IImage binaryMap = scoreMap.CreateThresholdedImage(threshold, false))
            {
                OpenCvImage binaryMapImage = binaryMap as OpenCvImage;
                OpenCvImage tempImage = null;
                if (binaryMapImage is null)
                {
                    binaryMapImage = new OpenCvImage(binaryMap.ToBytes());
                    tempImage = binaryMapImage;
                }

                Dictionary<IImage, Rectangle> smallBlobImgMap = new Dictionary<IImage, Rectangle>();
                try
                {
                    // 连通域
                    IList<IBlob> blobs = ComputeBlobs(binaryMapImage.mat, threshold, PixelConnectivity.Connectivity8);

                    if (!onlyMaxArea.HasValue)
                    {
                        foreach (IBlob smallBlob in blobs)
                        {
                            Rectangle imgRect = new Rectangle();
                            imgRect.Width = smallBlob.Width;
                            imgRect.Height = smallBlob.Height;
                            imgRect.X = smallBlob.Left;
                            imgRect.Y = smallBlob.Top;
                            // Blob left and top edges come from labelling and are not negative, so
                            // only the right and bottom edges are checked. For example, with Width
                            // 100, a blob at X 90 with width 15 reaches 105 and is skipped.
                            if (Width >= imgRect.X + imgRect.Width && Height >= imgRect.Y + imgRect.Height)
                            {
                                smallBlobImgMap.Add(Crop(imgRect.X, imgRect.Y, imgRect.Width, imgRect.Height), imgRect);
                            }

                        }
                    }
                    else if (blobs.Count >= 1)
                    {
                        // The Count check keeps Max and Min off an empty list, where they would
                        // throw. On equal areas, First picks the blob listed earliest, which is
                        // the lowest label.
                        int area = onlyMaxArea.Value ? blobs.Max(a => a.Area) : blobs.Min(a => a.Area);
                        IBlob smallBlob = blobs.First(a => a.Area == area);
                        Rectangle imgRect = new Rectangle();

                        imgRect.Width = smallBlob.Width;
                        imgRect.Height = smallBlob.Height;
                        imgRect.X = smallBlob.Left;
                        imgRect.Y = smallBlob.Top;

                        smallBlobImgMap.Add(Crop(imgRect.X, imgRect.Y, imgRect.Width, imgRect.Height), imgRect);
                    }

                    return smallBlobImgMap;
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error("OpenCvImage.CropConnectedComponetRects()", ex);
                    foreach (IImage img in smallBlobImgMap.Keys)
                    {
                        img.Dispose();
                    }
                    throw;
                }
                finally
                {
                    tempImage?.Dispose();
                }
            }

        }

        /// <summary>
        /// Runs OpenCV connected-component labelling with stats and turns each label except 0, the
        /// background, into a Blob with its area, centroid, bounding rectangle and label number.
        /// The threshold is only stored in each Blob, as 0 when null, and is not used for
        /// labelling. Every nonzero pixel of matrix counts as foreground.
        /// </summary>
        private static IList<IBlob> ComputeBlobs(
            InputArray matrix, double? threshold,
            PixelConnectivity connectivity = PixelConnectivity.Connectivity8,
            ConnectedComponentsAlgorithmsTypes connectedComponentsAlgorithmsType =
            ConnectedComponentsAlgorithmsTypes.Default)
        {
            using (OpenCvSharp.Mat<int> labels = new OpenCvSharp.Mat<int>())
            using (OpenCvSharp.Mat<int> stats = new OpenCvSharp.Mat<int>())
            using (OpenCvSharp.Mat<double> centroids = new OpenCvSharp.Mat<double>())
            {
                // Labeling
                int nLabels = Cv2.ConnectedComponentsWithStatsWithAlgorithm(matrix, labels, stats, centroids,
                    connectivity, MatType.CV_32S, connectedComponentsAlgorithmsType);

                // stats是CV_32S类型的Mat，根据label值来获得对应的属性值
                int[,] statsRect = stats.ToRectangularArray();
                // Rows of both arrays are indexed by label. Stats columns are selected by
                // ConnectedComponentsTypes, and centroid columns hold x and then y.
                double[,] centroidsRect = centroids.ToRectangularArray();

                // nLabels includes the background label, so an image with no foreground gives
                // nLabels 1 and an empty list.
                List<IBlob> blobs = new List<IBlob>(nLabels - 1);
                for (int i = 1; i < nLabels; i++)
                {
                    blobs.Add(new Blob()
                    {
                        Area = statsRect[i, (int)ConnectedComponentsTypes.Area],
                        Centroid = new PointD(centroidsRect[i, 0], centroidsRect[i, 1]),
                        Label = i,
                        Rect = new Rectangle(statsRect[i, (int)ConnectedComponentsTypes.Left], statsRect[i, (int)ConnectedComponentsTypes.Top],
                                             statsRect[i, (int)ConnectedComponentsTypes.Width], statsRect[i, (int)ConnectedComponentsTypes.Height]),
                        Threshold = threshold.GetValueOrDefault()
                    });
                }
                return blobs;
            }
        }

        /// <summary>
        /// With a threshold, labels a temporary binarized copy of this image. Without one, it
        /// labels this matrix directly, so every nonzero pixel counts as foreground. The temporary
        /// copy is disposed in finally, and the returned blobs hold only plain values.
        /// </summary>
        public override IList<IBlob> GetConnectedComponetBlobs(double? threshold = null)
        {
            OpenCvImage tempImage = null;
            try
            {
                OpenCvImage thisImage;
                if (threshold.HasValue)
                {
                    tempImage = CreateThresholdedImage(threshold.Value, false) as OpenCvImage;
                    // Anything other than an OpenCvImage from the threshold call is turned into an
                    // exception here, not treated as the unthresholded image.
                    thisImage = tempImage ?? throw new NullReferenceException();
                }
                else
                {
                    thisImage = this;
                }

                IList<IBlob> blobs;
                try
                {
                    blobs = ComputeBlobs(thisImage.mat, threshold, PixelConnectivity.Connectivity8);
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error("OpenCvImage.GetConnectedComponetBlobs()", ex);
                    throw;
                }

                return blobs;
            }
            finally
            {
                tempImage?.Dispose();
            }
        }

        /// <summary>
        /// Finds the outer contours of this image and fills, in place and in white, those whose
        /// contour area lies strictly between minArea and maxArea, which also fills any holes
        /// inside them. The area is the polygon area from ContourArea, so a contour of area exactly
        /// minArea is left unfilled.
        /// </summary>
        public override void FillContours(int minArea, int maxArea)
        {
            // Starting from an empty array lets the finally loop run safely if FindContours throws
            // before it assigns mats.
            OpenCvSharp.Mat[] mats = { };
            try
            {
                using(OpenCvSharp.Mat mat = new OpenCvSharp.Mat())
                {
                    // The temporary Mat receives the contour hierarchy, which nothing here reads.
                    this.mat.FindContours(out mats, mat, RetrievalModes.External, ContourApproximationModes.ApproxNone);
                    IEnumerable<OpenCvSharp.Mat> test = mats.Where(a => a.ContourArea() > minArea && a.ContourArea() < maxArea);
                    // Contour index -1 draws every contour in the filtered sequence, and thickness
                    // -1 fills them instead of outlining.
                    OpenCvSharp.Cv2.DrawContours(this.mat, test, -1, CvScalar.White, -1);
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("OpenCvImage.FillContours()", ex);
                throw;
            }

            finally
            {
                foreach (OpenCvSharp.Mat mat in mats)
                {
                    mat?.Dispose();
                }
            }
        }

        /// <summary>
        /// Uses the same contour selection as FillContours but draws onto a new black image of the
        /// same size, leaving this image unchanged. The result contains only the filled shapes.
        /// </summary>
        public override IImage CreateFilledContours(int minArea, int maxArea)
        {
            OpenCvSharp.Mat[] mats = { };
            try
            {
                IImage image = CreateGrayRectangle(Width, Height, 0);
                using (OpenCvSharp.Mat mat = new OpenCvSharp.Mat())
                {
                    this.mat.FindContours(out mats, mat, RetrievalModes.External, ContourApproximationModes.ApproxNone);
                    IEnumerable<OpenCvSharp.Mat> test = mats.Where(a => a.ContourArea() > minArea && a.ContourArea() < maxArea);

                    // Drawing needs the underlying Mat, so a gray image of another type is
                    // rejected.
                    if (!(image is OpenCvImage))
                    {
                        throw new Exception();
                    }
                    OpenCvSharp.Cv2.DrawContours((image as OpenCvImage).mat, test, -1, CvScalar.White, -1);
                }
                return image;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("OpenCvImage.CreateFilledContours()", ex);
                throw;
            }

            finally
            {
                foreach (OpenCvSharp.Mat mat in mats)
                {
                    mat?.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds a 32-bit single-channel Mat of label numbers with the same rows and columns as
        /// the Labels array, so that it can be sliced by blob rectangle.
        /// </summary>
        private static OpenCvSharp.Mat ToLabelMat(OpenCvSharp.ConnectedComponents connected)
        {
            int rows = connected.Labels.GetLength(0);
            int cols = connected.Labels.GetLength(1);

            return OpenCvSharp.Mat.FromPixelData(rows, cols, MatType.CV_32SC1, connected.Labels.GetBuffer());
        }

        /// <summary>
        /// Takes threshold as a fraction from 0 to 1 and settingValue as a byte value. It finds the
        /// blobs smaller than minArea in the binarized image, builds a white-on-black mask of
        /// exactly their pixels, and passes PasteImage a version of that mask where mask pixels
        /// equal settingValue and all others are 0, together with the mask itself.
        /// </summary>
        public override void ThresholdBlob(double threshold, int settingValue, int minArea = 0)
        {
            if (threshold < 0 || threshold > 1)
            {
                throw new ArgumentOutOfRangeException(nameof(threshold));
            }
            if (settingValue < 0 || settingValue > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(settingValue));
            }

            // No blob can have an area below zero or less, so there is nothing to change.
            if (minArea <= 0)
            {
                return;
            }

            try
            {
                // 根据阈值取得二值图，二值图是Mat，前景255背景0（或者反过来）
                using (IImage threshImg = CreateThresholdedImage(threshold, false))
                {
                    OpenCvImage threshOpenCvImg = threshImg as OpenCvImage;
                    if (!(threshImg is OpenCvImage))
                    {
                        throw new NullReferenceException();
                    }

                    // 对二值图做连通域分析
                    OpenCvSharp.ConnectedComponents connected = OpenCvSharp.Cv2.ConnectedComponentsEx(threshOpenCvImg.mat);
                    connected.Labels.GetBuffer();

                    // 找出需要删除的连通域：面积小于阈值的连通域
                    List<OpenCvSharp.ConnectedComponents.Blob> blobsNeedRemove = connected.Blobs.Where(a => a.Area < minArea).ToList();
                    // If no blob is below minArea, the image is left untouched.
                    if (!blobsNeedRemove.Any())
                    {
                        return;
                    }


                    using (OpenCvSharp.Mat labels = ToLabelMat(connected))
                    {
                        // 构造一个黑图，并将这些连通域已白色置回去
                        using (IImage backgroundImg = CreateZeroedImage())
                        {
                            OpenCvImage backgroundOpenCvImg = backgroundImg as OpenCvImage;
                            if (backgroundOpenCvImg is null)
                            {
                                throw new NullReferenceException();
                            }

                            // 遍历每个需要删除的连通域：构造roi矩阵记录每个roi区域中“当前连通域的标记及背景”
                            // labels对应的区域中与“当前连通域的标记”的连通域的位置值为255其余为0，黑白掩膜记为m
                            foreach (OpenCvSharp.ConnectedComponents.Blob curBlob in blobsNeedRemove)
                            {
                                // The roi is the size of the blob's bounding box and filled with
                                // its label. Comparing it for equality with the labels in that box
                                // gives 255 only on this blob's pixels, even where other blobs
                                // share the box. For example, with label 7, pixels labelled 7
                                // become 255 and pixels labelled 3 or 0 become 0.
                                using (OpenCvSharp.Mat roi = new OpenCvSharp.Mat(curBlob.Height, curBlob.Width, MatType.CV_32SC1, Scalar.All(curBlob.Label)))
                                {
                                    Mat onlyContainCurLabelMat = new Mat();
                                    Cv2.Compare(labels[curBlob.Rect], roi, onlyContainCurLabelMat, OpenCvSharp.CmpTypes.EQ);

                                    using (OpenCvImage onlyContainCurLabelImg = new OpenCvImage(onlyContainCurLabelMat))
                                    {
                                        // The single-blob mask is ORed into the black image at the
                                        // blob's corner, so the masks of all removed blobs build
                                        // up in one image.
                                        backgroundOpenCvImg.BitwiseORIntersected(onlyContainCurLabelImg, curBlob.Left, curBlob.Top);
                                    }
                                }
                            }

                            // max is the largest value one channel holds, for example 255 for one
                            // byte per channel. Thresholding at half of it turns 255 mask pixels
                            // into settingValue and leaves 0 at 0.
                            int valueBits = ElemSize1 * 8;
                            int max = (int)Math.Pow(2, valueBits) - 1;
                            using (OpenCvSharp.Mat destMat = backgroundOpenCvImg.mat.Threshold(max * 0.5, settingValue, OpenCvSharp.ThresholdTypes.Binary))
                            {
                                using (OpenCvImage destImg = new OpenCvImage(destMat))
                                {
                                    PasteImage(destImg, backgroundOpenCvImg);
                                }
                            }
                        }
                    }

                }



            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("OpenCvImage.ThresholdConnectedComponetByAreaAndSetValue()", ex);
                throw;
            }
        }


        /// <summary>
        /// Scales the fraction to the channel range and binarizes in place. For example, an 8-bit
        /// image with threshold 0.5 gets a cut at 127.5: pixels above it become 255 and the rest 0,
        /// and inverse swaps the two.
        /// </summary>
        public override void Threshold(double threshold, bool inverse)
        {
            int valueBits = ElemSize1 * 8;
            int max = (int)Math.Pow(2, valueBits) - 1;

            double thresholdvalue = threshold * max;

            OpenCvSharp.Cv2.Threshold(mat, mat, thresholdvalue, max, inverse ? OpenCvSharp.ThresholdTypes.BinaryInv : OpenCvSharp.ThresholdTypes.Binary);
        }

        /// <summary>
        /// Applies the same scaling and binarization as Threshold, but writes into a new image and
        /// leaves this one unchanged.
        /// </summary>
        public override IImage CreateThresholdedImage(double threshold, bool inverse)
        {
            int valueBits = ElemSize1 * 8;
            int max = (int)Math.Pow(2, valueBits) - 1;

            double thresholdvalue = threshold * max;

            OpenCvSharp.Mat mat = null;
            try
            {
                mat = new OpenCvSharp.Mat();
                OpenCvSharp.Cv2.Threshold(this.mat, mat, thresholdvalue, max, inverse ? OpenCvSharp.ThresholdTypes.BinaryInv : OpenCvSharp.ThresholdTypes.Binary);
                OpenCvImage image = new OpenCvImage(mat);
                // Nulling the local hands the Mat to image, so a later exception cannot dispose a
                // Mat that the returned image still uses.
                mat = null;
                return image;
            }
            catch (Exception)
            {
                mat?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Binarizes in place with Otsu's method, which picks the cut from the histogram, and only
        /// single-channel images are accepted. Output pixels are 0 or max, and inverse swaps them.
        /// </summary>
        public override void ThresholdAuto(bool inverse)
        {
            if (ChannelNum != 1)
            {
                LogManager.Logger.Error("OpenCvImage.ThresholdAuto(): ChannelNum should be 1", null);
                throw new Exception();
            }
            int valueBits = ElemSize1 * 8;
            int max = (int)Math.Pow(2, valueBits) - 1;
            try
            {
                if (inverse)
                {
                    // With the Otsu flag OpenCV computes the threshold itself, so the 128 passed
                    // here is not used as the cut.
                    OpenCvSharp.Cv2.Threshold(mat, mat, 128, max, OpenCvSharp.ThresholdTypes.Otsu | OpenCvSharp.ThresholdTypes.BinaryInv);
                }
                else
                {
                    OpenCvSharp.Cv2.Threshold(mat, mat, 128, max, OpenCvSharp.ThresholdTypes.Otsu | OpenCvSharp.ThresholdTypes.Binary);
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("OpenCvImage.ThresholdAuto()", ex);
                throw;
            }
        }

        /// <summary>
        /// Applies the same Otsu binarization into a new image and leaves this one unchanged.
        /// </summary>
        public override IImage CreateThresholdedImageAuto(bool inverse)
        {
            if (ChannelNum != 1)
            {
                LogManager.Logger.Error("OpenCvImage.CreateThresholdedImageAuto(): ChannelNum should be 1", null);
                throw new Exception();
            }
            int valueBits = ElemSize1 * 8;
            int max = (int)Math.Pow(2, valueBits) - 1;
            OpenCvSharp.Mat mat = null;
            try
            {
                mat = new OpenCvSharp.Mat();
                if (inverse)
                {
                    OpenCvSharp.Cv2.Threshold(this.mat, mat, 128, max, OpenCvSharp.ThresholdTypes.Otsu | OpenCvSharp.ThresholdTypes.BinaryInv);
                }
                else
                {
                    OpenCvSharp.Cv2.Threshold(this.mat, mat, 128, max, OpenCvSharp.ThresholdTypes.Otsu | OpenCvSharp.ThresholdTypes.Binary);
                }
                OpenCvImage image = new OpenCvImage(mat);
                mat = null;
                return image;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("OpenCvImage.CreateThresholdedImageAuto()", ex);
                mat?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Binarizes in place against a local threshold for each pixel: the mean of its blockSize
        /// neighbourhood minus c, or a Gaussian-weighted mean for any type other than Mean. OpenCV
        /// requires blockSize to be odd and greater than 1.
        /// </summary>
        public override void AdaptiveThreshold(AdaptiveThresholdType adaptiveThresholdType, bool inverse,
                                               int blockSize, double c)
        {
            if (ChannelNum != 1)
            {
                LogManager.Logger.Error("OpenCvImage.AdaptiveThreshold(): ChannelNum should be 1", null);
                throw new Exception();
            }
            int valueBits = ElemSize1 * 8;
            int max = (int)Math.Pow(2, valueBits) - 1;

            try
            {
                OpenCvSharp.ThresholdTypes type = inverse ? OpenCvSharp.ThresholdTypes.BinaryInv : OpenCvSharp.ThresholdTypes.Binary;
                OpenCvSharp.AdaptiveThresholdTypes atype
                    = adaptiveThresholdType == AdaptiveThresholdType.Mean ? OpenCvSharp.AdaptiveThresholdTypes.MeanC
                                                                          : OpenCvSharp.AdaptiveThresholdTypes.GaussianC;
                OpenCvSharp.Cv2.AdaptiveThreshold(mat, mat, max, atype, type, blockSize, c);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("OpenCvImage.AdaptiveThreshold()", ex);
                throw;
            }
        }

        /// <summary>
        /// Applies the same adaptive threshold into a new image and leaves this one unchanged.
        /// </summary>
        public override IImage CreateAdaptiveThresholdedImage(AdaptiveThresholdType adaptiveThresholdType, bool inverse,
                                                              int blockSize, double c)
        {
            if (ChannelNum != 1)
            {
                LogManager.Logger.Error("OpenCvImage.CreateAdaptiveThresholdedImage(): ChannelNum should be 1", null);
                throw new Exception();
            }

            int valueBits = ElemSize1 * 8;
            int max = (int)Math.Pow(2, valueBits) - 1;

            OpenCvSharp.Mat mat = null;
            try
            {
                mat = new OpenCvSharp.Mat();

                OpenCvSharp.ThresholdTypes type = inverse ? OpenCvSharp.ThresholdTypes.BinaryInv : OpenCvSharp.ThresholdTypes.Binary;
                OpenCvSharp.AdaptiveThresholdTypes atype
                    = adaptiveThresholdType == AdaptiveThresholdType.Mean ? OpenCvSharp.AdaptiveThresholdTypes.MeanC
                                                                          : OpenCvSharp.AdaptiveThresholdTypes.GaussianC;
                OpenCvSharp.Cv2.AdaptiveThreshold(this.mat, mat, max, atype, type, blockSize, c);

                OpenCvImage image = new OpenCvImage(mat);
                mat = null;
                return image;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("OpenCvImage.CreateAdaptiveThresholdedImage()", ex);
                mat?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The casts throw InvalidCastException unless right, and mask when given, are OpenCvImage
        /// instances. The old Mat is disposed only after the result exists, and then the result
        /// replaces it.
        /// </summary>
        public override void BitwiseAnd(IImage right, IImage mask = null)
        {
            OpenCvImage img = (OpenCvImage)right;
            OpenCvImage maskImg = (OpenCvImage)mask;
            // A null mask applies the AND to every pixel; with a mask, pixels outside it become 0.
            var result = new OpenCvSharp.Mat(mat.Size(), mat.Type(), OpenCvSharp.Scalar.All(0));
            OpenCvSharp.Cv2.BitwiseAnd(mat, img.mat, result, maskImg?.mat);
            mat.Dispose();
            mat = result;
        }

        /// <summary>
        /// Works in place, and the cast requires right to be an OpenCvImage.
        /// </summary>
        public override void BitwiseOR(IImage right)
        {
            OpenCvImage img = (OpenCvImage)right;
            OpenCvSharp.Cv2.BitwiseOr(mat, img.mat, mat);
        }

        public override void BitwiseXOR(IImage right)
        {
            OpenCvImage img = (OpenCvImage)right;
            OpenCvSharp.Cv2.BitwiseXor(mat, img.mat, mat);
        }

        public override void BitwiseNot()
        {
            OpenCvSharp.Cv2.BitwiseNot(mat, mat);
        }

        /// <summary>
        /// Clips the destination rectangle left to this image's bounds and shifts or shrinks the
        /// source rectangle right by the same amounts, so both stay the same size and aligned. For
        /// example, on a 100×100 image, a destination of (-3,2,10,10) becomes (0,2,7,10) and the
        /// source becomes (3,0,7,10).
        /// </summary>
        private void ClipRectPair(ref OpenCvSharp.Rect left, ref OpenCvSharp.Rect right)
        {
            if (left.X < 0)
            {
                left.Width += left.X;
                right.X -= left.X;
                left.X = 0;
                right.Width = left.Width;
            }

            if (left.Y < 0)
            {
                left.Height += left.Y;
                right.Y -= left.Y;
                left.Y = 0;
                right.Height = left.Height;
            }

            if (left.X + left.Width > Width)
            {
                left.Width -= left.X + left.Width - Width;
                right.Width = left.Width;
            }

            if (left.Y + left.Height > Height)
            {
                left.Height -= left.Y + left.Height - Height;
                right.Height = left.Height;
            }
        }

        /// <summary>
        /// ANDs right onto the region of this image that starts at (x,y), clipped to the image. A
        /// right image that is not an OpenCvImage is skipped without any change.
        /// </summary>
        public override void BitwiseAndIntersected(IImage right, int x, int y)
        {
            if (right is null)
            {
                throw new ArgumentNullException(nameof(right));
            }

            OpenCvSharp.Rect destRect = new OpenCvSharp.Rect(x, y, right.Width, right.Height);
            OpenCvSharp.Rect srcRect = new OpenCvSharp.Rect(0, 0, right.Width, right.Height);
            ClipRectPair(ref destRect, ref srcRect);
            OpenCvImage image = right as OpenCvImage;
            if (image is null)
            {
                return;
            }
            // The sub-matrix views share this image's pixels, so writing to mat[destRect] changes
            // the image in place.
            OpenCvSharp.Cv2.BitwiseAnd(mat[destRect], image.mat[srcRect], mat[destRect]);
        }

        /// <summary>
        /// Works like BitwiseAndIntersected but with OR, which is how ThresholdBlob builds up its
        /// mask blob by blob.
        /// </summary>
        public override void BitwiseORIntersected(IImage right, int x, int y)
        {
            if (right is null)
            {
                throw new ArgumentNullException(nameof(right));
            }

            OpenCvSharp.Rect destRect = new OpenCvSharp.Rect(x, y, right.Width, right.Height);
            OpenCvSharp.Rect srcRect = new OpenCvSharp.Rect(0, 0, right.Width, right.Height);
            ClipRectPair(ref destRect, ref srcRect);
            OpenCvImage image = right as OpenCvImage;
            if (image is null)
            {
                return;
            }
            OpenCvSharp.Cv2.BitwiseOr(mat[destRect], image.mat[srcRect], mat[destRect]);
        }

        /// <summary>
        /// Swaps in the blended Mat and clears image.mat so that disposing image does not free it,
        /// and then the previous Mat is disposed.
        /// </summary>
        public override void AddWeighted(IImage right, double weight = 0.5)
        {
            using (OpenCvImage image = CreateBlendedImage(right, weight))
            {
                OpenCvSharp.Mat mat = null;
                try
                {
                    mat = this.mat;
                    this.mat = image.mat;
                    image.mat = null;
                }
                finally
                {
                    mat?.Dispose();
                }
            }
        }

        /// <summary>
        /// mask is dereferenced to build its inverse, so it must not be null.
        /// </summary>
        public override void AddWeighted(IImage right, IImage mask, double weight = 0.5)
        {
            using (OpenCvImage image = CreateBlendedImage(right, weight))
            {
                // The blend is kept inside the mask and this image outside it, so the OR gives
                // the blend inside and this image's own pixels outside.
                image.Mask(mask);
                using (IImage outside = mask.CreateBitwiseNotImage())
                    Mask(outside);
                BitwiseOR(image);
            }
        }

        /// <summary>
        /// Writes the per-pixel absolute difference into this image, and the cast requires right to
        /// be an OpenCvImage.
        /// </summary>
        public override void AbsoluteDifference(IImage right)
        {
            OpenCvSharp.Cv2.Absdiff(mat, ((OpenCvImage)right).mat, mat);
        }

        /// <summary>
        /// Computes the same absolute difference into a new image and accepts any IImage by
        /// converting it from bytes first.
        /// </summary>
        public override IImage CreateAbsoluteDifference(IImage right)
        {
            if (right == null)
            {
                throw new ArgumentNullException(nameof(right));
            }

            OpenCvImage imageRight = right as OpenCvImage;
            OpenCvImage imageDisposable = null;
            OpenCvSharp.Mat mat = null;
            try
            {
                if (imageRight == null)
                {
                    imageRight = new OpenCvImage(right.ToBytes());
                    imageDisposable = imageRight;
                }

                mat = new OpenCvSharp.Mat();
                OpenCvSharp.Cv2.Absdiff(this.mat, imageRight.mat, mat);

                OpenCvImage image = new OpenCvImage(mat);
                mat = null;
                return image;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("OpenCvImage.CreateAbsoluteDifference()", ex);
                mat?.Dispose();
                throw;
            }
            finally
            {
                imageDisposable?.Dispose();
            }
        }

        public override IImage CreateBitwiseAndImage(IImage right, IImage mask = null)
        {
            return ComputeBitwiseAnd(right, mask);
        }

        public override IImage CreateBitwiseORImage(IImage right)
        {
            return CreateBitwiseOrImage(right);
        }

        public override IImage CreateBitwiseXORImage(IImage right)
        {
            return CreateBitwiseXorImage(right);
        }

        public override IImage CreateBitwiseNotImage()
        {
            return CreateInvertedImage();
        }

        public override IImage CreateAddWeightedImage(IImage right, double weight = 0.5)
        {
            return CreateBlendedImage(right, weight);
        }

        /// <summary>
        /// Applies the masked blend to a clone, leaving this image unchanged.
        /// </summary>
        public override IImage CreateAddWeightedImage(IImage right, IImage mask, double weight = 0.5)
        {
            IImage ret = Clone();
            ret.AddWeighted(right, mask, weight);
            return ret;
        }

        public override IImage CreateSubtractImage(IImage right)
        {
            return ComputeSubtract(right);
        }

        /// <summary>
        /// Cv2.Subtract saturates, so in 8-bit, 30 minus 50 gives 0 and not a wrapped value.
        /// </summary>
        private OpenCvImage ComputeSubtract(IImage right)
        {
            if (right == null)
            {
                throw new ArgumentNullException(nameof(right));
            }

            OpenCvImage imageRight = right as OpenCvImage;
            OpenCvImage imageDisposable = null;
            OpenCvSharp.Mat mat = null;
            try
            {
                if (imageRight == null)
                {
                    imageRight = new OpenCvImage(right.ToBytes());
                    imageDisposable = imageRight;
                }

                mat = new OpenCvSharp.Mat();
                OpenCvSharp.Cv2.Subtract(this.mat, imageRight.mat, mat);

                OpenCvImage image = new OpenCvImage(mat);
                mat = null;
                return image;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("OpenCvImage.CreateSubtractImage()", ex);
                mat?.Dispose();
                throw;
            }
            finally
            {
                imageDisposable?.Dispose();
            }
        }

        /// <summary>
        /// Works like BitwiseAnd but returns a new image and accepts any IImage for right and mask,
        /// converting each from bytes when needed.
        /// </summary>
        private OpenCvImage ComputeBitwiseAnd(IImage right, IImage mask = null)
        {
            if (right == null)
            {
                throw new ArgumentNullException(nameof(right));
            }

            OpenCvImage imageRight = right as OpenCvImage;
            OpenCvImage imageDisposable = null;

            OpenCvImage imageMask = mask as OpenCvImage;
            OpenCvImage imageMaskDisposable = null;

            OpenCvSharp.Mat mat = null;
            try
            {
                if (imageRight == null)
                {
                    imageRight = new OpenCvImage(right.ToBytes());
                    imageDisposable = imageRight;
                }

                // A mask is converted only when one was given and it is not already an
                // OpenCvImage, and a null mask ANDs every pixel.
                if (imageMask == null && mask != null)
                {
                    imageMask = new OpenCvImage(mask.ToBytes());
                    imageMaskDisposable = imageMask;
                }

                mat = new OpenCvSharp.Mat();
                OpenCvSharp.Cv2.BitwiseAnd(this.mat, imageRight.mat, mat, imageMask?.mat);

                OpenCvImage image = new OpenCvImage(mat);
                mat = null;
                return image;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("OpenCvImage.CreateBitwiseAndImage()", ex);
                mat?.Dispose();
                throw;
            }
            finally
            {
                imageDisposable?.Dispose();
                imageMaskDisposable?.Dispose();
            }
        }
    }
}
