/*
 * Contour extraction, histograms, image alignment, trapezoid and polar warps, drawing and
 * superpixel labelling for OpenCvImage, all built on OpenCV calls over the wrapped Mat. The usual
 * path converts inputs with ToMat and ToGray, works on temporary Mats in using blocks, and wraps
 * the resulting Mat in a new OpenCvImage. On failure the method logs, disposes any partly built
 * result and rethrows. CorrectTrapezoid and WarpPolarImage run the matching Create method and then
 * Replace moves the new Mat into this image. Drawing and MaskedPointImage write straight into
 * this.mat, and the label methods read this image as a 16-bit label map through LabelMat.
 */
using Belsarel.VI.Core.Logging;
using OpenCvSharp;
using OpenCvSharp.XImgProc;
using System;
using System.Collections.Generic;
using System.Linq;
using Color = System.Drawing.Color;
using Rectangle = System.Drawing.Rectangle;
using SysDrawingPoint = System.Drawing.Point;
using SysDrawingSize = System.Drawing.Size;

namespace Belsarel.VI.Core.Data.OpenCv
{
    /// <summary>
    /// IImage の輪郭、ヒストグラム、位置合わせ、台形補正、極座標変換、描画、スーパーピクセルの実装。
    /// </summary>
    public partial class OpenCvImage : Image
    {
        #region Contours

        /// <summary>
        /// 二値画像から輪郭を取得します。useTree の場合は最外輪郭ごとに子輪郭を穴として持ちます。
        /// 各輪郭の BoundingBox はこの画像全体（原点、角度 0）です。
        /// </summary>
        public override IList<IContour> CreateContours(bool useTree)
        {
            // Kept outside the try so the finally block can dispose every Mat that FindContours
            // returned, whichever path leaves the method.
            Mat[] contours = null;
            List<IContour> listOfContour = null;
            try
            {
                using (var gray = ToGray(this.mat))
                using (var hierarchy = new Mat())
                {
                    var mode = useTree ? RetrievalModes.Tree : RetrievalModes.External;
                    // ApproxNone keeps every boundary pixel. With RetrievalModes.External the
                    // hierarchy holds only outer contours; with Tree its third entry (Item3) is
                    // the parent index, or -1 at the top level.
                    gray.FindContours(out contours, hierarchy, mode, ContourApproximationModes.ApproxNone);
                    listOfContour = new List<IContour>();
                    // Every contour gets the whole image as its box, not its own bounds. For
                    // example, a 640x480 image gives (0, 0, 640, 480) at angle 0.
                    var imageBox = new Rectangle(0, 0, this.Width, this.Height);
                    // Contours whose rotated box has no width or height (single points and lines
                    // one pixel thick) are left out.
                    bool HasArea(Mat contour)
                    {
                        var rect = contour.MinAreaRect();
                        // The (int) casts truncate, so a box 0.9 pixels wide counts as having no
                        // area, just like a single point.
                        return (int)rect.Size.Width > 0 && (int)rect.Size.Height > 0;
                    }
                    // The Mat is cloned because the finally block disposes the originals in
                    // contours, so each returned contour must own its own copy.
                    Contour ToContour(Mat contour, Holes holes) =>
                        new Contour(new OpenCvContourPoints(contour.Clone()), holes) { BoundingBox = new BoundingBox { Rect = imageBox, Angle = 0 } };

                    // Without a tree there are no holes, and the hierarchy is not read.
                    if (!useTree)
                    {
                        listOfContour.AddRange(contours.Where(HasArea).Select(contour => ToContour(contour, null)));
                        return listOfContour;
                    }

                    // Only top-level contours (parent -1) become keys. Each key collects the
                    // points of its direct children as holes.
                    var parents = new Dictionary<int, List<IContourPoints>>();
                    for (var i = 0; i < contours.Length; i++)
                        if (hierarchy.At<Vec4i>(0, i).Item3 < 0)
                            parents.Add(i, new List<IContourPoints>());

                    for (var i = 0; i < contours.Length; i++)
                    {
                        // A child whose parent is not top level (a contour inside a hole) matches
                        // no key and is left out.
                        var parentId = hierarchy.At<Vec4i>(0, i).Item3;
                        if (parentId >= 0 && parents.ContainsKey(parentId))
                            parents[parentId].Add(new OpenCvContourPoints(contours[i].Clone()));
                    }

                    // Holes are kept whatever their size. Only the outer contour must pass
                    // HasArea.
                    foreach (var parent in parents)
                    {
                        if (HasArea(contours[parent.Key]))
                        {
                            listOfContour.Add(ToContour(contours[parent.Key], new Holes(parent.Value)));
                        }
                        else
                        {
                            // These hole clones were already made, so they are disposed when their
                            // outer contour is dropped.
                            parent.Value.ForEach(hole => hole.Dispose());
                        }
                    }
                    return listOfContour;
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.CreateContours), ex);
                // Contours built before the failure are disposed so that no clone outlives the
                // failed call.
                if (listOfContour != null)
                    foreach (var item in listOfContour)
                        item.Dispose();
                throw;
            }
            finally
            {
                // Each entry may be null, hence the null-conditional on every item.
                if (contours != null)
                    foreach (var item in contours)
                        item?.Dispose();
            }
        }

        #endregion

        #region Histogram

        /// <summary>
        /// 指定チャンネルのヒストグラム（size 行 1 列、CV_32F）を作成します。
        /// </summary>
        public override IImage CreateHistogram(int size, float minRange, float maxRange, int channel, IImage mask = null)
        {
            Mat hist = null;
            try
            {
                hist = new Mat();
                // Single-dimension histogram with size uniform bins over minRange..maxRange, upper
                // bound exclusive. For example, size 256 with range 0..256 gives one bin per 8-bit
                // value. A null mask from ToMat means every pixel is counted.
                Cv2.CalcHist(new[] { this.mat }, new[] { channel }, ToMat(mask), hist, 1, new[] { size }, new[] { new Rangef(minRange, maxRange) });
                return new OpenCvImage(hist);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.CreateHistogram), ex);
                hist?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// このヒストグラム（1 列）を棒グラフにした画像を作成します。幅と高さはビン数です。
        /// </summary>
        public override IImage CreateHistogramImage(Color foregroundColor, Color backgroundColor)
        {
            Mat image = null;
            try
            {
                using (var values = new Mat())
                {
                    // Converted to float so the bin counts can be read with At<float>, whatever
                    // the depth of this image.
                    this.mat.ConvertTo(values, MatType.CV_32F);
                    values.MinMaxLoc(out double _, out double max);
                    // The histogram is one column, so its row count is the number of bins. The
                    // picture is square, with one pixel column per bin.
                    var width = values.Rows;
                    var height = width;
                    // The tallest bin nearly fills the height; + 1 keeps the divisor above zero.
                    var rateHeight = height / (max + 1);
                    image = new Mat(height, width, MatType.CV_8UC3, ToScalar(backgroundColor));
                    var foreground = ToScalar(foregroundColor);
                    for (var x = 0; x < width; x++)
                    {
                        // Example: 256 bins with a maximum count of 999 gives a rate of 256/1000 =
                        // 0.256, so a bin of 999 becomes 255 pixels and a bin of 3 becomes 0.
                        // Since value ≤ max, freq stays at most height - 1.
                        var freq = (int)(values.At<float>(x) * rateHeight);
                        // Bins that round to zero height are not drawn, because a line from
                        // height-1 to height would reach one row below the image.
                        if (freq > 0)
                            image.Line(new Point(x, height - 1), new Point(x, height - freq), foreground);
                    }
                }
                return new OpenCvImage(image);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.CreateHistogramImage), ex);
                image?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// 0 でない画素の数を返します（カラー画像はグレースケールで数えます）。
        /// </summary>
        public override int CountNonZero()
        {
            try
            {
                // Cv2.CountNonZero takes only one channel, so colour is reduced to gray first. A
                // colour pixel with very small channel values can round to 0 in gray and then is
                // not counted.
                using (var gray = ToGray(this.mat))
                    return Cv2.CountNonZero(gray);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.CountNonZero), ex);
                throw;
            }
        }

        #endregion

        #region Alignment

        /// <summary>
        /// この画像を何度（時計回り）回転するとマスター画像に重なるかを求めます。
        /// 画像中心を軸に回転させ、内接円内の差が最小になる角度を 1 度刻み、続いて 0.1 度刻みで探します。
        /// optimizeSize の場合は長辺 128 画素に縮小して探します。
        /// </summary>
        public override double CalculateOffsetRotation(IImage master, bool optimizeSize = true)
        {
            if (master == null) throw new ArgumentNullException(nameof(master));
            try
            {
                // ToMat returns an OpenCvImage's own Mat or a newly decoded one. ToGray always
                // makes a new Mat, so the using blocks dispose only the copies.
                using (var masterGray = ToGray(ToMat(master)))
                using (var thisGray = ToGray(this.mat))
                using (var masterResized = masterGray.Resize(thisGray.Size()))
                {
                    // Only shrinks, never enlarges. For example, 1024x768 gives 0.125 and a 128x96
                    // search image, while 100x50 gives min(1, 1.28) = 1.
                    var scale = optimizeSize ? Math.Min(1.0, 128.0 / Math.Max(this.Width, this.Height)) : 1.0;
                    using (var source = thisGray.Resize(new Size(), scale, scale, InterpolationFlags.Area))
                    using (var target = masterResized.Resize(source.Size(), 0, 0, InterpolationFlags.Area))
                    using (var circle = new Mat(source.Size(), MatType.CV_8UC1, Scalar.All(0)))
                    {
                        var center = new Point2f(source.Width * 0.5f, source.Height * 0.5f);
                        // The mask is a filled disc of radius min/2 - 1 (47 for 128x96). It keeps
                        // the black corners that rotation brings in out of the comparison.
                        circle.Circle((int)center.X, (int)center.Y, Math.Min(source.Width, source.Height) / 2 - 1, Scalar.All(255), -1);

                        double Difference(double angle)
                        {
                            // GetRotationMatrix2D turns counterclockwise for positive angles, so
                            // the negation makes a positive angle turn the image clockwise.
                            using (var rotation = Cv2.GetRotationMatrix2D(center, -angle, 1))
                            using (var rotated = new Mat())
                            using (var diff = new Mat())
                            {
                                Cv2.WarpAffine(source, rotated, rotation, source.Size(), InterpolationFlags.Linear, BorderTypes.Constant);
                                Cv2.Absdiff(rotated, target, diff);
                                // Mean absolute gray difference inside the disc. Lower means a
                                // better overlap.
                                return Cv2.Mean(diff, circle).Val0;
                            }
                        }

                        double Search(double from, double to, double step)
                        {
                            var best = from;
                            var bestDifference = double.MaxValue;
                            // A later angle wins only if its difference is strictly lower, so ties
                            // keep the earliest angle.
                            for (var angle = from; angle <= to; angle += step)
                            {
                                var difference = Difference(angle);
                                if (difference < bestDifference)
                                {
                                    bestDifference = difference;
                                    best = angle;
                                }
                            }
                            return best;
                        }

                        // 360 trials at whole degrees, -180 through 179.
                        var coarse = Search(-180, 179, 1);
                        // The fine pass tries tenths within one degree of the coarse result, and
                        // rounding removes the drift of adding 0.1 again and again. A coarse -180
                        // searches -181..-179, so the result can fall just outside -180..179.
                        return Math.Round(Search(coarse - 1, coarse + 1, 0.1), 1);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.CalculateOffsetRotation), ex);
                throw;
            }
        }

        /// <summary>
        /// 大津の二値化で得た前景の最小外接矩形が水平（landscape なら横長、そうでなければ縦長）になるよう、
        /// 矩形の中心を軸に回転した画像を作成します。
        /// </summary>
        public override IImage CreateRotateCorrectionImage(bool landscape = true)
        {
            try
            {
                using (var gray = ToGray(this.mat))
                using (var binary = gray.Threshold(0, 255, ThresholdTypes.Binary | ThresholdTypes.Otsu))
                using (var points = new Mat())
                {
                    // FindNonZero lists the coordinates of the foreground pixels that Otsu's
                    // threshold picked. An empty image yields no rows, and an unchanged copy is
                    // returned.
                    Cv2.FindNonZero(binary, points);
                    if (points.Rows == 0)
                        return this.Clone();
                    var rect = points.MinAreaRect();
                    // OpenCV's angle turns the box's width side clockwise, and the long side a
                    // quarter turn more when the box is tall. The image is turned back by the
                    // smallest turn that brings the long side to the wanted direction.
                    double tilt = rect.Angle + (rect.Size.Width >= rect.Size.Height ? 0 : 90) - (landscape ? 0 : 90);
                    // Folds the tilt into -90..90. Example: a tall box of angle 30 wanted
                    // landscape gives 120, and 120/180 rounds to 1, so tilt is -60. Math.Round
                    // rounds halves to even, so 90 stays 90 and 270 becomes -90.
                    tilt -= Math.Round(tilt / 180) * 180;
                    // Rotated turns clockwise for positive angles, so -tilt undoes the tilt around
                    // the box centre.
                    return this.Rotated(rect.Center, -tilt);
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.CreateRotateCorrectionImage), ex);
                throw;
            }
        }

        /// <summary>
        /// テンプレート（マスター）画像の中央部分をこの画像で探し、その位置がマスターと同じになるよう平行移動した画像を作成します。
        /// </summary>
        public override IImage CreateTranslateCorrectionImage(IImage templateImage)
        {
            if (templateImage == null) throw new ArgumentNullException(nameof(templateImage));
            try
            {
                // The middle half of the template in each direction. For example, 200x100 gives
                // Rect(50, 25, 100, 50).
                var center = new Rect(templateImage.Width / 4, templateImage.Height / 4, templateImage.Width / 2, templateImage.Height / 2);
                using (var templateGray = ToGray(ToMat(templateImage)))
                using (var part = new Mat(templateGray, center))
                using (var thisGray = ToGray(this.mat))
                using (var result = new Mat())
                {
                    Cv2.MatchTemplate(thisGray, part, result, TemplateMatchModes.CCoeffNormed);
                    // The fourth output is the location of the maximum, which is the best match
                    // for CCoeffNormed.
                    result.MinMaxLoc(out _, out double _, out _, out Point found);
                    // Moves the found spot back to where it sits in the template. For example,
                    // found (60, 30) against (50, 25) shifts by (-10, -5).
                    return this.Translated(center.X - found.X, center.Y - found.Y);
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.CreateTranslateCorrectionImage), ex);
                throw;
            }
        }

        /// <summary>
        /// ORB 特徴点の対応（距離の小さい順に最大 matchMaxNumber 組）から回転・移動・拡大を推定し、
        /// この画像を train 画像に重ねた画像（train と同じサイズ）を作成します。
        /// </summary>
        public override IImage CreateKeyPointCorrectionImage(IImage train, int matchMaxNumber = 10)
        {
            if (train == null) throw new ArgumentNullException(nameof(train));
            Mat corrected = null;
            try
            {
                using (var trainGray = ToGray(ToMat(train)))
                using (var thisGray = ToGray(this.mat))
                using (var orb = ORB.Create(1000))
                using (var thisDescriptors = new Mat())
                using (var trainDescriptors = new Mat())
                using (var matcher = new BFMatcher(NormTypes.Hamming, crossCheck: true))
                {
                    orb.DetectAndCompute(thisGray, null, out var thisKeyPoints, thisDescriptors);
                    orb.DetectAndCompute(trainGray, null, out var trainKeyPoints, trainDescriptors);
                    if (thisDescriptors.Empty() || trainDescriptors.Empty())
                        throw new InvalidOperationException("No key points");
                    // The smallest distances are the most similar descriptors. Take keeps fewer
                    // pairs when fewer matches exist.
                    var matches = matcher.Match(thisDescriptors, trainDescriptors).OrderBy(match => match.Distance).Take(matchMaxNumber).ToList();
                    using (var from = InputArray.Create(matches.Select(match => thisKeyPoints[match.QueryIdx].Pt).ToArray()))
                    using (var to = InputArray.Create(matches.Select(match => trainKeyPoints[match.TrainIdx].Pt).ToArray()))
                    using (var transform = Cv2.EstimateAffinePartial2D(from, to))
                    {
                        if (transform == null || transform.Empty())
                            throw new InvalidOperationException("The transform could not be estimated");
                        corrected = new Mat();
                        // The output has the train image's size. Areas with no source pixel are
                        // filled black.
                        Cv2.WarpAffine(this.mat, corrected, transform, new Size(train.Width, train.Height), InterpolationFlags.Linear, BorderTypes.Constant);
                    }
                }
                return new OpenCvImage(corrected);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.CreateKeyPointCorrectionImage), ex);
                corrected?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// 矩形の中心を軸に、矩形の角度（angleInverse なら逆向き）だけ時計回りに回転した画像を作成します。サイズはこの画像と同じです。
        /// </summary>
        public override IImage CreateRotatedImage(IBoundingBox boundingBox, bool angleInverse = false)
        {
            if (boundingBox == null) throw new ArgumentNullException(nameof(boundingBox));
            try
            {
                // Centre of the box's axis-aligned rectangle. For example, X 10, Y 20, W 100, H 40
                // gives (60, 40).
                var center = new Point2f(boundingBox.X + boundingBox.Width * 0.5f, boundingBox.Y + boundingBox.Height * 0.5f);
                return this.Rotated(center, angleInverse ? -boundingBox.Angle : boundingBox.Angle);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.CreateRotatedImage), ex);
                throw;
            }
        }

        /// <summary>
        /// テンプレートマッチング（正規化相関係数）の結果画像（CV_32F）を作成します。
        /// </summary>
        public override IImage CreateMatchTemplateImage(IImage templateImage)
        {
            if (templateImage == null) throw new ArgumentNullException(nameof(templateImage));
            Mat result = null;
            try
            {
                result = new Mat();
                // No gray conversion here, so both images must have matching type and channels.
                // The result is (W-w+1)x(H-h+1) with scores in -1..1.
                Cv2.MatchTemplate(this.mat, ToMat(templateImage), result, TemplateMatchModes.CCoeffNormed);
                return new OpenCvImage(result);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.CreateMatchTemplateImage), ex);
                result?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// 0 でない画素から最も近い 0 の画素までの距離画像（CV_32F）を作成します。
        /// </summary>
        public override IImage CreateDistanceTransform()
        {
            Mat result = null;
            try
            {
                using (var gray = ToGray(this.mat))
                {
                    result = new Mat();
                    // Every nonzero gray pixel counts as foreground. The 3x3 mask gives
                    // approximate Euclidean distances, and zero pixels stay 0.
                    Cv2.DistanceTransform(gray, result, DistanceTypes.L2, DistanceTransformMasks.Mask3);
                }
                return new OpenCvImage(result);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.CreateDistanceTransform), ex);
                result?.Dispose();
                throw;
            }
        }

        #endregion

        #region Trapezoid

        /// <summary>
        /// 二値画像の最大の四角形を外接矩形へ射影した画像（四角形の外は黒）を作成します。
        /// </summary>
        public override IImage CreateCorrectTrapezoid(IImage binaryTrapezoid)
        {
            if (binaryTrapezoid == null) throw new ArgumentNullException(nameof(binaryTrapezoid));
            try
            {
                return this.Rectified(FindQuadrilateral(binaryTrapezoid));
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.CreateCorrectTrapezoid), ex);
                throw;
            }
        }

        public override void CorrectTrapezoid(IImage binaryTrapezoid) => this.Replace(this.CreateCorrectTrapezoid(binaryTrapezoid));

        /// <summary>
        /// 指定した 4 点の四角形を外接矩形へ射影した画像（四角形の外は黒）を作成します。
        /// </summary>
        public override IImage CreateCorrectTrapezoid(List<PointD> points)
        {
            if (points == null) throw new ArgumentNullException(nameof(points));
            if (points.Count != 4) throw new ArgumentOutOfRangeException(nameof(points));
            try
            {
                return this.Rectified(points.Select(point => new Point2f((float)point.X, (float)point.Y)).ToList());
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.CreateCorrectTrapezoid), ex);
                throw;
            }
        }

        public override void CorrectTrapezoid(List<PointD> points) => this.Replace(this.CreateCorrectTrapezoid(points));

        private static List<Point2f> FindQuadrilateral(IImage binaryTrapezoid)
        {
            using (var gray = ToGray(ToMat(binaryTrapezoid)))
            {
                gray.FindContours(out Point[][] contours, out _, RetrievalModes.External, ContourApproximationModes.ApproxSimple);
                // Largest area wins. FirstOrDefault yields null when there are no contours, which
                // is turned into an exception.
                var largest = contours.OrderByDescending(contour => Cv2.ContourArea(contour)).FirstOrDefault()
                    ?? throw new InvalidOperationException("No trapezoid found");
                // Simplifies with a tolerance of 2% of the perimeter. For example, a 400x300
                // outline with perimeter 1400 gives 28 pixels. Anything other than exactly four
                // vertices is rejected.
                var corners = Cv2.ApproxPolyDP(largest, Cv2.ArcLength(largest, true) * 0.02, true);
                if (corners.Length != 4)
                    throw new InvalidOperationException("The trapezoid has " + corners.Length + " corners");
                return corners.Select(corner => new Point2f(corner.X, corner.Y)).ToList();
            }
        }

        private OpenCvImage Rectified(List<Point2f> corners)
        {
            // The same ordered corners feed both the transform and the bounding rectangle used for
            // masking.
            var ordered = OrderCornersClockwise(corners);
            Mat result = null;
            try
            {
                using (var transform = GetRectifyingTransform(ordered))
                {
                    result = new Mat();
                    Cv2.WarpPerspective(this.mat, result, transform, this.mat.Size(), InterpolationFlags.Linear, BorderTypes.Constant);
                }
                // Only the straightened rectangle is kept; everything around it becomes black.
                using (var mask = new Mat(result.Size(), MatType.CV_8UC1, Scalar.All(255)))
                {
                    // The bounding rectangle is clipped to the image so the ROI stays valid when a
                    // corner lies outside it, for example at x = -5.
                    mask[Cv2.BoundingRect(ordered) & new Rect(0, 0, result.Width, result.Height)].SetTo(Scalar.All(0));
                    // The mask is 255 outside the rectangle, so only those pixels are set to
                    // black.
                    result.SetTo(Scalar.All(0), mask);
                }
                return new OpenCvImage(result);
            }
            catch
            {
                result?.Dispose();
                throw;
            }
        }

        #endregion

        #region Warp polar

        /// <summary>
        /// 中心点のまわりを極座標展開した画像（横方向が半径、縦方向が角度）を作成します。
        /// isInside の場合は半径の内側を、そうでなければ半径から画像の最も遠い角までの外側を展開します。
        /// </summary>
        public override IImage CreateWarpPolarImage(SysDrawingSize size, PointD centerPoint, double radius, bool isInside)
        {
            if (centerPoint == null) throw new ArgumentNullException(nameof(centerPoint));
            if (radius <= 0) throw new ArgumentOutOfRangeException(nameof(radius));
            Mat result = null;
            try
            {
                var center = new Point2f((float)centerPoint.X, (float)centerPoint.Y);
                result = new Mat();
                if (isInside)
                {
                    // Columns run over radius 0..radius and rows over the full turn. Points
                    // outside the source are filled with zero.
                    Cv2.WarpPolar(this.mat, result, new Size(size.Width, size.Height), center, radius, InterpolationFlags.Linear | InterpolationFlags.WarpFillOutliers, WarpPolarMode.Linear);
                    return new OpenCvImage(result);
                }

                var corners = new[] { new Point2d(0, 0), new Point2d(this.Width, 0), new Point2d(0, this.Height), new Point2d(this.Width, this.Height) };
                // Distance from the centre to the farthest image corner, so the outer band reaches
                // every pixel.
                var maxRadius = corners.Max(corner => corner.DistanceTo(new Point2d(center.X, center.Y)));
                // The outer band would be empty, and the width formula below would divide by zero
                // or a negative number.
                if (maxRadius <= radius) throw new ArgumentOutOfRangeException(nameof(radius));
                // The whole range is unwrapped at a width that gives the outer part size.Width
                // columns, and the inner columns are cut away.
                var fullWidth = (int)Math.Ceiling(size.Width * maxRadius / (maxRadius - radius));
                using (var full = new Mat())
                {
                    Cv2.WarpPolar(this.mat, full, new Size(fullWidth, size.Height), center, maxRadius, InterpolationFlags.Linear | InterpolationFlags.WarpFillOutliers, WarpPolarMode.Linear);
                    // Example: a 400x300 image centred at (200, 150) with radius 100 gives
                    // maxRadius 250. size.Width 300 gives fullWidth ceil(300*250/150) = 500, and
                    // columns 200..499 cover radius 100..250.
                    full[new Rect(fullWidth - size.Width, 0, size.Width, size.Height)].CopyTo(result);
                }
                return new OpenCvImage(result);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.CreateWarpPolarImage), ex);
                result?.Dispose();
                throw;
            }
        }

        public override void WarpPolarImage(SysDrawingSize size, PointD centerPoint, double radius, bool isInside) =>
            this.Replace(this.CreateWarpPolarImage(size, centerPoint, radius, isInside));

        #endregion

        #region Drawing

        /// <summary>
        /// 描画色。1 チャンネル画像では A, R, G, B の最大値を輝度とします（DrawRect と共通）。
        /// </summary>
        private Scalar DrawingScalar(Color color) =>
            this.ChannelNum == 1 ? new Scalar(Math.Max(color.A, Math.Max(color.R, Math.Max(color.B, color.G)))) : ToScalar(color);

        public override void DrawLine(SysDrawingPoint startPoint, SysDrawingPoint endPoint, Color color, int thickness)
        {
            // On a one-channel image the brightness is the largest of A, R, G and B. Any colour
            // with A = 255, such as Color.Black, therefore draws 255.
            this.mat.Line(new Point(startPoint.X, startPoint.Y), new Point(endPoint.X, endPoint.Y), DrawingScalar(color), thickness);
        }

        public override void DrawPolyLines(List<List<SysDrawingPoint>> pointsList, bool isClosed, Color color, int thickness)
        {
            if (pointsList == null) throw new ArgumentNullException(nameof(pointsList));
            // Each inner list is drawn as a separate polyline. isClosed also joins its last point
            // to its first.
            Cv2.Polylines(this.mat, pointsList.Select(points => points.Select(point => new Point(point.X, point.Y))), isClosed, DrawingScalar(color), thickness);
        }

        public override void DrawCircle(Circle circle, Color color, int thickness)
        {
            if (circle == null) throw new ArgumentNullException(nameof(circle));
            // The radius is rounded with Math.Round, which rounds halves to even, so 2.5 becomes
            // 2. A negative thickness fills the disc.
            this.mat.Circle(new Point(circle.CenterPoint.X, circle.CenterPoint.Y), (int)Math.Round(circle.Radius), DrawingScalar(color), thickness);
        }

        /// <summary>
        /// 楕円を描画します。短径が楕円の角度の向き、長径がそれに直交する向きです（IContourPoints.CalcEllipse と同じ）。
        /// </summary>
        public override void DrawEllipse(Ellipse ellipse, Color color, int thickness)
        {
            if (ellipse == null) throw new ArgumentNullException(nameof(ellipse));
            var box = new RotatedRect(new Point2f((float)ellipse.CenterPoint.X, (float)ellipse.CenterPoint.Y),
                new Size2f(ellipse.ShortDiameter.Length, ellipse.LongDiameter.Length), (float)ellipse.Angle);
            this.mat.Ellipse(box, DrawingScalar(color), thickness);
        }

        public override void DrawContours(IContourPoints contour, Color color, int thickness, int offsetX = 0, int offsetY = 0)
        {
            if (contour == null) throw new ArgumentNullException(nameof(contour));
            var points = contour.ToPoints().Select(point => new Point(point.X, point.Y));
            // The points form one contour, so index -1 draws just that one. The offset shifts
            // every point, and a negative thickness fills the interior.
            this.mat.DrawContours(new[] { points }, -1, DrawingScalar(color), thickness, LineTypes.Link8, null, int.MaxValue, new Point(offsetX, offsetY));
        }

        #endregion

        #region Super pixel

        /// <summary>
        /// SLIC でスーパーピクセルに分割します。rate は処理時の縮小率で、ラベルは元のサイズに戻します。
        /// </summary>
        public override ISuperPixel CreateSuperPixel(int regionSize = 10, float ruler = 10f, int numIterations = 10, int minElementSize = 20, double rate = 1)
        {
            Mat labels = null;
            Mat contourMask = null;
            try
            {
                // rate scales both sides. For example, 0.5 turns 1000x800 into 500x400, and
                // regionSize is then measured in the reduced image.
                using (var small = this.mat.Resize(new Size(), rate, rate, InterpolationFlags.Area))
                using (var slic = SuperpixelSLIC.Create(small, SLICType.SLICO, regionSize, ruler))
                using (var smallLabels = new Mat())
                using (var labels16 = new Mat())
                {
                    // EnforceLabelConnectivity runs only after the iterations, and is skipped when
                    // minElementSize is 0 or less.
                    slic.Iterate(numIterations);
                    if (minElementSize > 0)
                        slic.EnforceLabelConnectivity(minElementSize);
                    slic.GetLabels(smallLabels);
                    // SLIC labels come out as 32-bit integers. They are stored as 16-bit unsigned
                    // to match LabelMat and the ushort readers below.
                    smallLabels.ConvertTo(labels16, MatType.CV_16UC1);
                    // Nearest-neighbour resizing copies labels without blending, so no new label
                    // values appear.
                    labels = labels16.Resize(this.mat.Size(), 0, 0, InterpolationFlags.Nearest);
                    contourMask = new Mat();
                    // Label borders are taken from the full-size labels, so they match LabelsImage.
                    using (var rightLabels = Translate(labels, -1, 0, InterpolationFlags.Nearest, BorderTypes.Replicate))
                    using (var downLabels = Translate(labels, 0, -1, InterpolationFlags.Nearest, BorderTypes.Replicate))
                    using (var right = new Mat())
                    using (var down = new Mat())
                    {
                        // rightLabels holds each pixel's right neighbour (shifted by -1). The
                        // replicated border makes the last column compare equal to itself, so the
                        // image edge is not marked.
                        Cv2.Compare(labels, rightLabels, right, CmpTypes.NE);
                        Cv2.Compare(labels, downLabels, down, CmpTypes.NE);
                        Cv2.BitwiseOr(right, down, contourMask);
                    }
                    var result = new OpenCvSuperPixel(new OpenCvImage(labels), new OpenCvImage(contourMask), slic.GetNumberOfSuperpixels());
                    // Ownership has passed to the result, so the catch block must not dispose
                    // these Mats.
                    labels = null;
                    contourMask = null;
                    return result;
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.CreateSuperPixel), ex);
                labels?.Dispose();
                contourMask?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// このラベル画像について、labelCount 未満の各ラベルの座標を集めます。
        /// </summary>
        public override Dictionary<ushort, IList<PointUS>> CreateLabelPointDictionary(int labelCount)
        {
            try
            {
                // Every label below labelCount gets a key up front, so an unused label yields an
                // empty list. A negative labelCount makes Enumerable.Range throw.
                var dictionary = Enumerable.Range(0, labelCount).ToDictionary(label => (ushort)label, label => (IList<PointUS>)new List<PointUS>());
                using (var labels = this.LabelMat())
                {
                    for (var y = 0; y < labels.Rows; y++)
                        for (var x = 0; x < labels.Cols; x++)
                        {
                            var label = labels.At<ushort>(y, x);
                            // Labels at or above labelCount are skipped, so the dictionary lookup
                            // cannot miss.
                            if (label < labelCount)
                                dictionary[label].Add(new PointUS((ushort)x, (ushort)y));
                        }
                }
                return dictionary;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.CreateLabelPointDictionary), ex);
                throw;
            }
        }

        /// <summary>
        /// 指定した座標の画素を 255 にします。
        /// </summary>
        public override void MaskedPointImage(IList<PointUS> points)
        {
            if (points == null) throw new ArgumentNullException(nameof(points));
            var white = Scalar.All(255);
            // Each 1x1 ROI shares this image's data, so SetTo writes 255 into every channel of
            // that pixel in place.
            foreach (var point in points)
                using (var pixel = new Mat(this.mat, new Rect(point.X, point.Y, 1, 1)))
                    pixel.SetTo(white);
        }

        /// <summary>
        /// このラベル画像のラベルを昇順で返します。マスクがある場合はマスクの 0 でない画素のラベルだけです。
        /// </summary>
        public override IList<ushort> GetLabels(IImage mask = null)
        {
            try
            {
                using (var labels = this.LabelMat())
                using (var maskGray = mask == null ? null : ToGray(ToMat(mask)))
                {
                    // SortedSet removes duplicate labels and keeps them in ascending order.
                    var found = new SortedSet<ushort>();
                    for (var y = 0; y < labels.Rows; y++)
                        for (var x = 0; x < labels.Cols; x++)
                            if (maskGray == null || maskGray.At<byte>(y, x) != 0)
                                found.Add(labels.At<ushort>(y, x));
                    return found.ToList();
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.GetLabels), ex);
                throw;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Compares with the leading dot and ignores case, so "WEBP" without a dot does not match.
        /// </summary>
        private static bool IsImageWebPExtensions(string ext) =>
            string.Equals(ext, ".webp", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Matches any of three JPEG extensions case-insensitively, each written with its leading
        /// dot.
        /// </summary>
        private static bool IsImageJpegExtensions(string ext) =>
            new[] { ".jpg", ".jpeg", ".jpe" }.Contains(ext, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// IImage の Mat を返します（OpenCvImage 以外はエンコードを経由して読み込みます）。
        /// </summary>
        private static Mat ToMat(IImage image) =>
            image == null ? null : (image as OpenCvImage)?.mat ?? Cv2.ImDecode(image.ToBytes(), ImreadModes.Unchanged);

        private static Mat ToGray(Mat source)
        {
            var gray = new Mat();
            // The caller always gets a new Mat, so disposing it never affects source. One channel
            // is copied and four channels drop alpha.
            switch (source.Channels())
            {
                case 1: source.CopyTo(gray); break;
                case 4: Cv2.CvtColor(source, gray, ColorConversionCodes.BGRA2GRAY); break;
                // Every other channel count goes through BGR2GRAY, which expects three channels.
                default: Cv2.CvtColor(source, gray, ColorConversionCodes.BGR2GRAY); break;
            }
            return gray;
        }

        private Mat LabelMat()
        {
            var labels = new Mat();
            // ConvertTo rounds and saturates into 0..65535, so At<ushort> reads valid values
            // whatever the source depth.
            this.mat.ConvertTo(labels, MatType.CV_16UC1);
            return labels;
        }

        /// <summary>
        /// source を (dx, dy) だけ平行移動した、同じサイズの Mat を作成します。
        /// </summary>
        private static Mat Translate(Mat source, int dx, int dy, InterpolationFlags interpolation, BorderTypes border)
        {
            var moved = new Mat();
            // The affine matrix [1 0 dx; 0 1 dy] moves pixel (x, y) to (x+dx, y+dy). For example,
            // dx = -1 brings each pixel's right neighbour to it.
            using (var translation = Mat.FromPixelData(2, 3, MatType.CV_64FC1, new double[] { 1, 0, dx, 0, 1, dy }))
                Cv2.WarpAffine(source, moved, translation, source.Size(), interpolation, border);
            return moved;
        }

        /// <summary>
        /// center を軸に angle 度（時計回り）回転した、同じサイズの画像を作成します。
        /// </summary>
        private OpenCvImage Rotated(Point2f center, double angle)
        {
            var rotated = new Mat();
            // The negated angle makes positive values clockwise. The size stays the same, so
            // corners are cut off and uncovered areas turn black.
            using (var rotation = Cv2.GetRotationMatrix2D(center, -angle, 1))
                Cv2.WarpAffine(this.mat, rotated, rotation, this.mat.Size(), InterpolationFlags.Linear, BorderTypes.Constant);
            return new OpenCvImage(rotated);
        }

        private OpenCvImage Translated(int dx, int dy) =>
            new OpenCvImage(Translate(this.mat, dx, dy, InterpolationFlags.Linear, BorderTypes.Constant));

        /// <summary>
        /// 作成した画像の Mat をこの画像に移します。
        /// </summary>
        private void Replace(IImage created)
        {
            // Every Create method here returns an OpenCvImage, so the cast holds for all callers
            // in this file.
            var image = (OpenCvImage)created;
            var old = this.mat;
            // The new Mat is installed before the old one is disposed, so this.mat never refers to
            // a freed Mat.
            this.mat = image.mat;
            // Clearing the created image's reference leaves this image as the only owner of the
            // moved Mat.
            image.mat = null;
            old?.Dispose();
        }

        #endregion
    }
}
