/*
 * Contract for one contour: its points, two bounding boxes and a set of shape measurements. Scalar
 * measurements are nullable, so a null value means none is held. Each Calculate method returns
 * nothing, so its result can only be read back through the matching property. Each Check method
 * takes a range plus an isOutRange flag and also returns nothing, so its outcome is visible only
 * through state such as IsEnabled. The contour is IDisposable, so whoever creates or clones one
 * must dispose it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 輪郭とその計測結果のインターフェース
    /// </summary>
    public interface IContour : IDisposable
    {
        IContourPoints Points { get; }
        IBoundingBox PointsBoundingBox { get; set; }
        IBoundingBox BoundingBox { get; set; }
        /// <summary>
        /// Nullable so that a missing area can be told apart from an area of 0.
        /// </summary>
        double? Area { get; }
        double? ContourLength { get; }
        Holes Holes { get; }
        Roundness Roundness { get; }
        double? Circularity { get; }
        Linearity Linearity { get; }
        ConvexHull ConvexHull { get; }
        LineLength LineLength { get; }
        Polygon Polygon { get; }
        PointPair FarthestDistancePointPair { get; }
        LineSlope LineSlope { get; }
        int? Count { get; }
        Ellipse Ellipse { get; }
        double? LineDensity { get; }
        LineWidth LineWidth { get; }
        bool IsEnabled { get; }
        int Id { get; set; }
        /// <summary>
        /// isExcludeHole defaults to false when the caller omits it.
        /// </summary>
        void CalculateArea(bool isExcludeHole = false);
        void CalculateLength();
        void CalculateRoundness(RoundnessCenterType roundnessCenterType);
        void CalculateCircularity();
        void CalculateLinearity(double allowableDistance);
        void CalculateConvexHull(double minLength, double maxLength);
        void CalculateLineLength();
        void CalculatePolygonApproximation(int lineCount, bool isSmoothing);
        void CalculateFarthestDistance();
        void CalculateLineSlope();
        /// <summary>
        /// Receives the other contours as a concrete List rather than an interface.
        /// </summary>
        void CalculateCount(List<IContour> contours);
        void CalculateEllipseDiameter();
        void CalculateLineDensity();
        void CalculateLineWidth();
        /// <summary>
        /// Every Check method shares this parameter shape: a lower bound, an upper bound and the
        /// isOutRange flag.
        /// </summary>
        void CheckArea(double minArea, double maxArea, bool isOutRange);
        void CheckLength(double minLength, double maxLength, bool isOutRange);
        void CheckHoles(int minCount, int maxCount, bool isOutRange);
        void CheckRoundness(double minRate, double maxRate, bool isOutRange);
        void CheckCircularity(double minRate, double maxRate, bool isOutRange);
        void CheckLinearity(double minRate, double maxRate, bool isOutRange);
        void CheckConvexHull(int minCount, int maxCount, bool isOutRange);
        void CheckLineLength(double minLength, double maxLength, bool isOutRange);
        /// <summary>
        /// Unlike the other checks, this one also takes a lineCount, just as
        /// CalculatePolygonApproximation does.
        /// </summary>
        void CheckPolygonApproximation(int lineCount, double minLength, double maxLength, bool isOutRange);
        void CheckFarthestDistance(double minLength, double maxLength, bool isOutRange);
        void CheckLineSlope(double minSlope, double maxSlope, bool isOutRange);
        void CheckCount(int minCount, int maxCount, bool isOutRange);
        void CheckEllipseShortDiameter(double minDiameter, double maxDiameter, bool isOutRange);
        void CheckEllipseLongDiameter(double minDiameter, double maxDiameter, bool isOutRange);
        void CheckLineDensity(double minDensity, double maxDensity, bool isOutRange);
        void CheckLineMaxWidth(double minLength, double maxLength, bool isOutRange);
        void CheckLineMinWidth(double minLength, double maxLength, bool isOutRange);
        void CheckLineVarianceWidth(double minLength, double maxLength, bool isOutRange);
        IBoundingBox GetOriginBoundingBox();
        /// <summary>
        /// The offsets default to 0, so a caller that passes none draws at the contour's own
        /// coordinates.
        /// </summary>
        void Draw(IImage image, Color color, int thickness, int offsetX = 0, int offsetY = 0);
        /// <summary>
        /// Returns the concrete Contour class, not IContour, so every implementation is tied to
        /// that class.
        /// </summary>
        Contour Clone();
        IBlob ToBlob(bool isOrigin = false);
    }
}
