/*
 * Holds one binarized contour's points and optional holes, computes shape measurements on request
 * and filters the contour by them. Each Calculate method asks the point set, or values already
 * cached, for a result and stores it in a property; each Check method then reads that property and
 * clears IsEnabled when the value fails the given bounds. Only the constructor sets IsEnabled to
 * true, so checks accumulate and a rejected contour stays rejected. A Check must follow its
 * matching Calculate, since reference-typed results start out null and are dereferenced directly.
 * Clone rebuilds a contour by cloning each result, and Dispose releases the points, holes and
 * convex hull.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Belsarel.VI.Core.Data {
    /// <summary>
    /// 提供二值化后的轮廓集合信息
    /// </summary>
    public class Contour : IContour, IDisposable {
        /// <summary>
        /// 轮廓集合
        /// </summary>
        public IContourPoints Points { get; private set; }
        /// <summary>
        /// 轮廓最小矩形
        /// </summary>
        public IBoundingBox PointsBoundingBox { get; set; }
        /// <summary>
        /// 有角度的最小矩形
        /// </summary>
        public IBoundingBox BoundingBox { get; set; }
        /// <summary>
        /// 轮廓面积
        /// </summary>
        public double? Area { get; private set; }
        /// <summary>
        /// 轮廓线长度
        /// </summary>
        public double? ContourLength { get; private set; }
        /// <summary>
        /// 空洞集合信息
        /// </summary>
        public Holes Holes { get; private set; }
        /// <summary>
        /// 圆度信息
        /// </summary>
        public Roundness Roundness { get; private set; }
        /// <summary>
        /// 紧密度信息
        /// </summary>
        public double? Circularity { get; private set; }
        /// <summary>
        /// 线状度信息
        /// </summary>
        public Linearity Linearity { get; private set; }
        /// <summary>
        /// 凸包信息
        /// </summary>
        public ConvexHull ConvexHull {
            // Backed by a private field declared with the disposal members; the private setter
            // lets Clone's initializer and Dispose assign it.
            get => convexHull;
            private set => convexHull = value;
        }
        /// <summary>
        /// 直线长度信息
        /// </summary>
        public LineLength LineLength {
            get => lineLength;
            private set => lineLength = value;
        }
        /// <summary>
        /// 多边形近似信息
        /// </summary>
        public Polygon Polygon {
            get => polygon;
            private set => polygon = value;
        }
        /// <summary>
        /// 最远距离两点信息
        /// </summary>
        public PointPair FarthestDistancePointPair {
            get => farthestDistancePointPair;
            private set => farthestDistancePointPair = value;
        }
        /// <summary>
        /// 直线倾斜度信息
        /// </summary>
        public LineSlope LineSlope {
            get => lineSlope;
            private set => lineSlope = value;
        }
        /// <summary>
        /// 检索的个数
        /// </summary>
        public int? Count {
            get => count;
            private set => count = value;
        }
        /// <summary>
        /// 长短径
        /// </summary>
        public Ellipse Ellipse {
            get => ellipse;
            private set => ellipse = value;
        }
        /// <summary>
        /// 线密度
        /// </summary>
        public double? LineDensity {
            get => lineDensity;
            private set => lineDensity = value;
        }
        /// <summary>
        /// 线宽
        /// </summary>
        public LineWidth LineWidth {
            get => lineWidth;
            private set => lineWidth = value;
        }

        /// <summary>
        /// 是否OK
        /// </summary>
        public bool IsEnabled { get; private set; }
        /// <summary>
        /// Id has a public setter and is copied by Clone; nothing else in this class assigns it.
        /// </summary>
        public int Id { get => id; set => id = value; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="points">轮廓集合</param>
        /// <param name="holes">空洞集合</param>
        public Contour(IContourPoints points, Holes holes = null) {
            // PointsBoundingBox is computed once here and never refreshed; it stays null when
            // points is null.
            Points = points;
            Holes = holes;
            IsEnabled = true;
            PointsBoundingBox = Points?.CalculateBoundingRect();
        }
        /// <summary>
        /// 计算面积
        /// </summary>
        /// <param name="isExcludeHole">是否用最外面的轮廓减去内部的空洞</param>
        public void CalculateArea(bool isExcludeHole = false) {
            // Area is overwritten on every call, so the last call decides whether holes are
            // subtracted; CalculateCircularity, CalculateLineDensity and ToBlob reuse whatever is
            // cached here.
            var area = Points.ContourArea();
            if (!isExcludeHole) {
                Area = area;
                return;
            }
            // A contour built without Holes has nothing to exclude. For example, an outer area of
            // 500 with holes of 40 and 60 gives 400.
            var hArea = Holes?.HolesPoints.Sum(x => x.ContourArea()) ?? 0;
            Area = area - hArea;
        }
        /// <summary>
        /// 计算长度
        /// </summary>
        public void CalculateLength() {
            // The result is cached for CalculateCircularity and CheckLength; ArcLength is always
            // called with true.
            ContourLength = Points.ArcLength(true);
        }
        /// <summary>
        /// 计算Rondness
        /// </summary>
        /// <param name="roundnessCenterType"></param>
        public void CalculateRoundness(RoundnessCenterType roundnessCenterType) {
            // The center type is passed through unchanged; CheckRoundness compares Rate of the
            // returned object.
            Roundness = Points.CalculateRoundness(roundnessCenterType);
        }
        /// <summary>
        /// 计算紧密度
        /// </summary>
        public void CalculateCircularity() {
            // Uses cached values when present, which may already have holes subtracted; otherwise
            // computes fresh ones without caching them.
            var area = Area ?? Points.ContourArea();
            var length = ContourLength ?? Points.ArcLength(true);

            // 4πA/L² clamped to [0,1]: a circle of radius 10 gives 314.16·4π/62.83² ≈ 1, and a
            // 10×10 square gives 100·4π/40² ≈ 0.785.
            Circularity = Math.Max(Math.Min(area * 4 * Math.PI / (length * length), 1), 0);
        }
        /// <summary>
        /// 计算线状度
        /// </summary>
        public void CalculateLinearity(double allowableDistance) {
            // allowableDistance is passed through; CheckLinearity reads Rate of the result.
            Linearity = Points.CalculateLinearity(allowableDistance);
        }
        /// <summary>
        /// 计算凸包信息
        /// </summary>
        public void CalculateConvexHull(double minLength, double maxLength) {
            // The length limits are handed to the hull right after it is computed, before
            // CheckConvexHull reads its Count.
            ConvexHull = Points.CalculateConvexHull();
            ConvexHull.CheckLineLength(minLength, maxLength);
        }
        /// <summary>
        /// 计算直线长度
        /// </summary>
        public void CalculateLineLength() {
            // CalculateLineDensity and CalculateLineWidth reuse this cached result and only
            // compute it themselves while it is null.
            LineLength = Points.CalcLineLength();
        }
        /// <summary>
        /// 计算轮廓多边形近似
        /// </summary>
        /// <param name="lineCount">出力的线数量</param>
        public void CalculatePolygonApproximation(int lineCount, bool isSmoothing) {
            // CheckPolygonApproximation compares LineCount of this result with the requested count
            // exactly.
            Polygon = Points.CalcPolygonApproximation(lineCount, isSmoothing);
        }
        public void CalculateFarthestDistance() {
            // CheckFarthestDistance reads Distance of this pair.
            FarthestDistancePointPair = Points.CalcFarthestDistancePointPair();
        }
        public void CalculateLineSlope() {
            // CheckLineSlope compares Slope of this result.
            LineSlope = Points.CalcLineSlope();
        }
        public void CalculateCount(List<IContour> contours) {
            // Counts the enabled contours in the given list at call time, so it has to run after
            // the checks meant to affect it; every contour given the same list receives the same
            // Count.
            var count = contours.Count(x => x.IsEnabled);
            Count = count;
        }
        public void CalculateEllipseDiameter() {
            // Supplies both diameters read by CheckEllipseShortDiameter and
            // CheckEllipseLongDiameter.
            Ellipse = Points.CalcEllipse();
        }
        public void CalculateLineDensity() {
            // Missing inputs are filled first; an area computed here never subtracts holes, while
            // a previously cached area may. Example: area 200 over a line length of 50 gives a
            // density of 4.
            if (Area == null) CalculateArea();
            if (LineLength == null) CalculateLineLength();
            // LineDensity keeps its previous value when either input is still null after the calls
            // above.
            if (Area != null && LineLength != null) {
                LineDensity = Area.Value / LineLength.Length;
            }
        }
        public void CalculateLineWidth() {
            if (LineLength == null) CalculateLineLength();
            // Computed once: later calls keep the existing LineWidth even if LineLength has been
            // recalculated since.
            if (LineWidth == null) LineWidth = Points.CalcLineWidth(LineLength);
        }
        /// <summary>
        /// 区域检索
        /// </summary>
        /// <param name="minArea">最小面积</param>
        /// <param name="maxArea">最大面积</param>
        public void CheckArea(double minArea, double maxArea, bool isOutRange) {
            // In-range mode rejects values below minArea or above maxArea, with a negative maxArea
            // meaning no upper bound; out-of-range mode rejects exactly the values in-range mode
            // keeps. With min 100 and max -1, area 50 is rejected in-range and area 150 is
            // rejected out-of-range. A null Area makes every lifted comparison false, so an
            // uncalculated area never rejects.
            if (!isOutRange) {
                if (Area < minArea || (maxArea >= 0 && Area > maxArea)) {
                    IsEnabled = false;
                }
            } else {
                if (Area >= minArea && (Area <= maxArea || maxArea < 0)) {
                    IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// 长度检索
        /// </summary>
        /// <param name="minLength">最小长度</param>
        /// <param name="maxLength">最大长度</param>
        public void CheckLength(double minLength, double maxLength, bool isOutRange) {
            // Same bound rules as CheckArea; an uncalculated ContourLength compares false in both
            // branches and leaves the contour enabled.
            if (!isOutRange) {
                if (ContourLength < minLength || (maxLength >= 0 && ContourLength > maxLength)) {
                    IsEnabled = false;
                }
            } else {
                if (ContourLength >= minLength && (ContourLength <= maxLength || maxLength < 0)) {
                    IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// 空洞个数检索
        /// </summary>
        /// <param name="minCount">最小个数</param>
        /// <param name="maxCount">最大个数</param>
        public void CheckHoles(int minCount, int maxCount, bool isOutRange) {
            // A contour built without Holes counts as having none.
            var count = Holes?.Count ?? 0;
            // Same bound rules as CheckArea, applied to the hole count.
            if (!isOutRange) {
                if ((count < minCount || (maxCount >= 0 && count > maxCount))) {
                    IsEnabled = false;
                }
            } else {
                if (count >= minCount && (count <= maxCount || maxCount < 0)) {
                    IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// 圆度检索
        /// </summary>
        /// <param name="minRate">最小圆度</param>
        /// <param name="maxRate">最大圆度</param>
        public void CheckRoundness(double minRate, double maxRate, bool isOutRange) {
            // Unlike the area-style checks, maxRate is always applied, so a negative maxRate is a
            // real limit here rather than "unbounded". Roundness must already be calculated, since
            // it is dereferenced directly.
            if (!isOutRange) {
                if ((Roundness.Rate < minRate || Roundness.Rate > maxRate)) {
                    IsEnabled = false;
                }
            } else {
                if (Roundness.Rate >= minRate && Roundness.Rate <= maxRate) {
                    IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// 紧凑度检索
        /// </summary>
        /// <param name="minRate">最小紧凑度</param>
        /// <param name="maxRate">最大紧凑度</param>
        public void CheckCircularity(double minRate, double maxRate, bool isOutRange) {
            // Circularity is nullable, so before CalculateCircularity both branches compare false
            // and the contour is kept; bounds apply as in CheckRoundness.
            if (!isOutRange) {
                if (Circularity < minRate || Circularity > maxRate) {
                    IsEnabled = false;
                }
            } else {
                if (Circularity >= minRate && Circularity <= maxRate) {
                    IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// 线状度检索
        /// </summary>
        /// <param name="minRate">最小线状度</param>
        /// <param name="maxRate">最大线状度</param>
        public void CheckLinearity(double minRate, double maxRate, bool isOutRange) {
            // Bounds apply as in CheckRoundness; Linearity must already be calculated.
            if (!isOutRange) {
                if ((Linearity.Rate < minRate || Linearity.Rate > maxRate)) {
                    IsEnabled = false;
                }
            } else {
                if (Linearity.Rate >= minRate && Linearity.Rate <= maxRate) {
                    IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// 凸包个数检索
        /// </summary>
        /// <param name="minCount">最小个数</param>
        /// <param name="maxCount">最大个数</param>
        public void CheckConvexHull(int minCount, int maxCount, bool isOutRange) {
            // Compares the hull count after CalculateConvexHull's length check; a negative
            // maxCount means no upper bound.
            if (!isOutRange) {
                if ((ConvexHull.Count < minCount) || (maxCount >= 0 && ConvexHull.Count > maxCount)) {
                    IsEnabled = false;
                }
            } else {
                if (ConvexHull.Count >= minCount && (ConvexHull.Count <= maxCount || maxCount < 0)) {
                    IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// 直线长度检索
        /// </summary>
        /// <param name="minLength">最小长度</param>
        /// <param name="maxLength">最大长度</param>
        public void CheckLineLength(double minLength, double maxLength, bool isOutRange) {
            // Reads LineLength.Length, so CalculateLineLength or a method that fills it must run
            // first; bounds follow CheckArea.
            if (!isOutRange) {
                if ((LineLength.Length < minLength || (maxLength >= 0 && LineLength.Length > maxLength))) {
                    IsEnabled = false;
                }
            } else {
                if (LineLength.Length >= minLength && (LineLength.Length <= maxLength || maxLength < 0)) {
                    IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// 多边形近似检索
        /// </summary>
        /// <param name="lineCount">出力线数量检索</param>
        /// <param name="minLength">最小长度</param>
        /// <param name="maxLength">最大长度</param>
        public void CheckPolygonApproximation(int lineCount, double minLength, double maxLength, bool isOutRange) {
            // CheckDistance receives the length limits before the count comparison, in both modes.
            Polygon.CheckDistance(minLength, maxLength);
            if (!isOutRange) {
                // Exact match only: in-range mode keeps just contours whose LineCount equals
                // lineCount, and out-of-range mode rejects just those.
                if (Polygon.LineCount != lineCount) {
                    IsEnabled = false;
                }
            } else {
                if (Polygon.LineCount == lineCount) {
                    IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// Distance of the cached pair is checked with CheckArea's bound rules;
        /// CalculateFarthestDistance must run first.
        /// </summary>
        public void CheckFarthestDistance(double minLength, double maxLength, bool isOutRange) {
            if (!isOutRange) {
                if ((FarthestDistancePointPair.Distance < minLength || (maxLength >= 0 && FarthestDistancePointPair.Distance > maxLength))) {
                    IsEnabled = false;
                }
            } else {
                if (FarthestDistancePointPair.Distance >= minLength && (FarthestDistancePointPair.Distance <= maxLength || maxLength < 0)) {
                    IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// A negative maxSlope removes the upper bound instead of setting a negative limit, while a
        /// negative minSlope still acts as a lower bound: with min -2 and max -1, slope 5 is kept
        /// in-range.
        /// </summary>
        public void CheckLineSlope(double minSlope, double maxSlope, bool isOutRange) {
            if (!isOutRange) {
                if ((LineSlope.Slope < minSlope || (maxSlope >= 0 && LineSlope.Slope > maxSlope))) {
                    IsEnabled = false;
                }
            } else {
                if (LineSlope.Slope >= minSlope && (LineSlope.Slope <= maxSlope || maxSlope < 0)) {
                    IsEnabled = false;
                }
            }
        }
        public void CheckCount(int minCount, int maxCount, bool isOutRange) {
            if (!isOutRange) {
                // Count is nullable, so before CalculateCount no comparison holds and the contour
                // is kept.
                if (Count < minCount || (maxCount >= 0 && Count > maxCount)) {
                    IsEnabled = false;
                }
            } else {
                if (Count >= minCount && (Count <= maxCount || maxCount < 0)) {
                    IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// Reads the short diameter's Length from the cached Ellipse; CalculateEllipseDiameter must
        /// run first.
        /// </summary>
        public void CheckEllipseShortDiameter(double minDiameter, double maxDiameter, bool isOutRange) {
            if (!isOutRange) {
                if ((Ellipse.ShortDiameter.Length < minDiameter || (maxDiameter >= 0 && Ellipse.ShortDiameter.Length > maxDiameter))) {
                    IsEnabled = false;
                }
            } else {
                if (Ellipse.ShortDiameter.Length >= minDiameter && (Ellipse.ShortDiameter.Length <= maxDiameter || maxDiameter < 0)) {
                    IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// Same as the short-diameter check, applied to the long diameter.
        /// </summary>
        public void CheckEllipseLongDiameter(double minDiameter, double maxDiameter, bool isOutRange) {
            if (!isOutRange) {
                if ((Ellipse.LongDiameter.Length < minDiameter || (maxDiameter >= 0 && Ellipse.LongDiameter.Length > maxDiameter))) {
                    IsEnabled = false;
                }
            } else {
                if (Ellipse.LongDiameter.Length >= minDiameter && (Ellipse.LongDiameter.Length <= maxDiameter || maxDiameter < 0)) {
                    IsEnabled = false;
                }
            }
        }
        public void CheckLineDensity(double minDensity, double maxDensity, bool isOutRange) {
            if (!isOutRange) {
                // LineDensity stays null when CalculateLineDensity never ran or could not divide,
                // and then the contour is kept.
                if (LineDensity < minDensity || (maxDensity >= 0 && LineDensity > maxDensity)) {
                    IsEnabled = false;
                }
            } else {
                if (LineDensity >= minDensity && (LineDensity <= maxDensity || maxDensity < 0)) {
                    IsEnabled = false;
                }
            }
        }
        public void CheckLineMaxWidth(double minLength, double maxLength, bool isOutRange) {
            // All three width checks read from the cached LineWidth, so CalculateLineWidth must
            // run first, and all share CheckArea's bound rules.
            var len = LineWidth.MaxWidth.Length;
            if (!isOutRange) {
                if (len < minLength || (maxLength >= 0 && len > maxLength)) {
                    IsEnabled = false;
                }
            } else {
                if (len >= minLength && (len <= maxLength || maxLength < 0)) {
                    IsEnabled = false;
                }
            }
        }

        public void CheckLineMinWidth(double minLength, double maxLength, bool isOutRange) {
            var len = LineWidth.MinWidth.Length;
            if (!isOutRange) {
                if (len < minLength || (maxLength >= 0 && len > maxLength)) {
                    IsEnabled = false;
                }
            } else {
                if (len >= minLength && (len <= maxLength || maxLength < 0)) {
                    IsEnabled = false;
                }
            }
        }
        public void CheckLineVarianceWidth(double minLength, double maxLength, bool isOutRange) {
            // Variance goes through the same bounds as the widths; the local name does not change
            // what is compared.
            var len = LineWidth.Variance;
            if (!isOutRange) {
                if (len < minLength || (maxLength >= 0 && len > maxLength)) {
                    IsEnabled = false;
                }
            } else {
                if (len >= minLength && (len <= maxLength || maxLength < 0)) {
                    IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// 从外接矩形得到再经过轮廓矩形最小面积旋转的原始矩形
        /// </summary>
        /// <returns>矩形</returns>
        public IBoundingBox GetOriginBoundingBox() {
            // Only Clone or an outside caller assigns BoundingBox; its rotation is applied to the
            // axis-aligned point rectangle.
            return BoundingBox.CreateRotationRectangleBoundingBox(PointsBoundingBox.Rect);
        }

        /// <summary>
        /// 绘制轮廓
        /// </summary>
        public void Draw(IImage image, Color color, int thickness, int offsetX = 0, int offsetY = 0) {
            // The null check comes before any drawing; offsets are passed to DrawContours
            // unchanged.
            if (image == null) {
                throw new ArgumentNullException(nameof(image));
            }

            image.DrawContours(Points, color, thickness, offsetX, offsetY);
        }

        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns>轮廓</returns>
        public Contour Clone() {
            // The constructor recomputes PointsBoundingBox from the cloned points instead of
            // copying it; the initializer then copies every other result, including IsEnabled, so
            // a rejected contour stays rejected in its clone.
            return new Contour(Points?.Clone(), Holes?.Clone()) {
                BoundingBox = BoundingBox?.Clone(),
                Area = Area,
                ContourLength = ContourLength,
                Roundness = Roundness?.Clone(),
                Circularity = Circularity,
                Linearity = Linearity?.Clone(),
                ConvexHull = ConvexHull?.Clone(),
                LineLength = LineLength?.Clone(),
                Polygon = Polygon?.Clone(),
                FarthestDistancePointPair = FarthestDistancePointPair?.Clone(),
                LineSlope = LineSlope?.Clone(),
                Count = Count,
                Ellipse = Ellipse?.Clone(),
                LineDensity = LineDensity,
                LineWidth = LineWidth?.Clone(),
                IsEnabled = IsEnabled,
                Id = Id
            };
        }
        /// <summary>
        /// 转换成斑点
        /// </summary>
        /// <returns>斑点</returns>
        public IBlob ToBlob(bool isOrigin = false) {
            // isOrigin switches to the rotated rectangle and its angle; otherwise the axis-aligned
            // point rectangle with angle 0 is used.
            var rect = isOrigin ? GetOriginBoundingBox().Rect : PointsBoundingBox.Rect;
            // Center is the rectangle midpoint: left 10, right 30, top 20, bottom 60 gives (20,
            // 40).
            var center = new PointD((rect.Left + rect.Right) * 0.5D, (rect.Top + rect.Bottom) * 0.5D);
            var angle = isOrigin ? BoundingBox.Angle : 0D;

            // Without points the centroid is the rectangle center and the area is width × height.
            if (Points == null) {
                return new Blob {
                    Rect = rect,
                    Centroid = center,
                    Area = rect.Width * rect.Height,
                    Angle = angle
                };
            }

            var centroid = Points?.Moments() ?? center;
            // In isOrigin mode the centroid is mapped with the same bounding box rotation, passing
            // isToOrigin false.
            if (isOrigin) centroid = BoundingBox.CreateRotationPointBoundingBox(centroid, isToOrigin: false);

            // A cached Area, which may have holes subtracted, takes precedence over a fresh area;
            // rounding is away from zero, so 12.5 becomes 13 and -12.5 becomes -13.
            return new Blob {
                Rect = rect,
                Centroid = centroid,
                Area = (int)Math.Round(Area ?? Points?.ContourArea() ?? 0L, MidpointRounding.AwayFromZero),
                Angle = angle
            };
        }

        #region IDisposable Support

        /// <summary>
        /// Guards Dispose so that a second call releases nothing again.
        /// </summary>
        private bool disposedValue = false;
        /// <summary>
        /// Backing fields for the properties above; of these only convexHull is released in
        /// Dispose.
        /// </summary>
        private ConvexHull convexHull;
        private LineLength lineLength;
        private Polygon polygon;
        private PointPair farthestDistancePointPair;
        private LineSlope lineSlope;
        private int? count;
        private Ellipse ellipse;
        private double? lineDensity;
        private LineWidth lineWidth;
        private int id;

        /// <summary>
        /// Only the managed path releases anything; afterwards Points is null, so any Calculate
        /// method that reads Points throws a NullReferenceException.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposedValue) {
                if (disposing) {
                    Points?.Dispose();
                    Points = null;
                    Holes?.Dispose();
                    Holes = null;
                    ConvexHull?.Dispose();
                    ConvexHull = null;
                }

                disposedValue = true;
            }
        }

        // 添加此代码以正确实现可处置模式。
        public void Dispose() {
            // Follows the standard dispose pattern: all release work happens in Dispose(true), and
            // SuppressFinalize tells the garbage collector no finalization is needed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
