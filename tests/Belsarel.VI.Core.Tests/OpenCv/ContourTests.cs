/*
 * Tests OpenCV-backed contour extraction and measurement on synthetic images: a ring with a hole,
 * a thin bar, a square, point lists wrapped in OpenCvContourPoints, and drawing onto
 * single-channel images. Calculate* calls fill the properties that the assertions and the matching
 * Check* calls read. A failing Check* clears IsEnabled. Tolerances are wide because contours
 * follow pixel edges rather than ideal shapes. The trait lets runs include or exclude these tests
 * by the "Native" key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Xunit;
using static Belsarel.VI.Core.Tests.OpenCv.ImageFactory;

namespace Belsarel.VI.Core.Tests.OpenCv
{
    [Trait("Native", "OpenCv")]
    public class ContourTests
    {
        /// <summary>
        /// A 60 by 60 black image with a white disc of radius 20 centred at (30, 30) and a black
        /// hole of radius 8 in its middle.
        /// </summary>
        static OpenCvImage Ring()
        {
            var image = Gray(60, 60, (x, y) => 0);
            image.DrawCircle(new Circle(new PointD(30, 30), 20), Color.White, -1);
            // On a gray image the largest of A, R, G and B is drawn, so the hole takes transparent black.
            image.DrawCircle(new Circle(new PointD(30, 30), 8), Color.FromArgb(0, 0, 0, 0), -1);
            return image;
        }

        [Fact]
        public void RingGivesOneContourWithOneHoleAndItsMeasurements()
        {
            using var ring = Ring();
            // With true, the hole is attached to the one outer contour as Holes rather than
            // returned as a contour of its own.
            var contours = ring.CreateContours(true);
            var contour = Assert.Single(contours);
            Assert.Equal(1, contour.Holes.Count);
            Assert.Equal(new Rectangle(0, 0, 60, 60), contour.BoundingBox.Rect);

            contour.CalculateArea(false);
            var outer = contour.Area.Value;
            contour.CalculateArea(true);
            // CalculateArea(false) gives the outer disc, about π·400 ≈ 1257. With true, the hole's
            // π·64 ≈ 201 is subtracted, so the difference is checked against 201 within ±20%.
            Assert.InRange(outer - contour.Area.Value, Math.PI * 64 * 0.8, Math.PI * 64 * 1.2);
            Assert.InRange(outer, Math.PI * 400 * 0.9, Math.PI * 400 * 1.05);

            // Each of the four roundness centre methods must rate the disc at 0.9 or more.
            foreach (RoundnessCenterType type in new[] { RoundnessCenterType.MZC, RoundnessCenterType.LSC, RoundnessCenterType.MIC, RoundnessCenterType.MCC })
            {
                contour.CalculateRoundness(type);
                Assert.InRange(contour.Roundness.Rate, 0.9, 1.0);
            }
            // Length and outer area are computed again just before circularity; the last
            // CalculateArea had been called with true, so it left the hole-free area in place.
            contour.CalculateLength();
            contour.CalculateArea(false);
            contour.CalculateCircularity();
            Assert.InRange(contour.Circularity.Value, 0.8, 1.0);
            contour.CalculateLinearity(2);
            // A disc rates low on linearity, while the bar below rates above 0.9.
            Assert.True(contour.Linearity.Rate < 0.3);
            contour.CalculateConvexHull(0, -1);
            Assert.True(contour.ConvexHull.Count > 8);
            contour.CalculateFarthestDistance();
            // The farthest pair of points on a radius-20 disc spans its diameter, about 40.
            Assert.InRange(contour.FarthestDistancePointPair.Distance, 38, 42);
            contour.CalculateEllipseDiameter();
            Assert.InRange(contour.Ellipse.LongDiameter.Length, 38, 42);
            Assert.InRange(contour.Ellipse.ShortDiameter.Length, 38, 42);
            contour.CalculateLineWidth();
            contour.CalculateLineDensity();
            contour.CalculateLineSlope();

            // The checks run on a clone, so the original's IsEnabled is untouched. The clone stays
            // enabled, so an upper bound of -1 does not reject here.
            var clone = contour.Clone();
            clone.CheckLineMaxWidth(0, -1, false);
            clone.CheckLineDensity(0, -1, false);
            clone.CheckLineSlope(0, -1, false);
            Assert.True(clone.IsEnabled);

            contour.CheckHoles(1, 1, false);
            contour.CheckRoundness(0.9, 1, false);
            Assert.True(contour.IsEnabled);
            // Area still holds the outer value of about 1257 from the last CalculateArea(false).
            // That is below the minimum of 2000, so the contour is disabled.
            contour.CheckArea(2000, -1, false);
            Assert.False(contour.IsEnabled);

            var blob = contour.ToBlob();
            // The disc spans x 10 to 50, so the blob width is 40 to 42, with the centroid at the
            // centre (30, 30).
            Assert.InRange(blob.Rect.Width, 40, 42);
            Assert.InRange(blob.Centroid.X, 29.5, 30.5);
            Assert.InRange(contour.ToBlob(true).Centroid.Y, 29.5, 30.5);

            var list = new ContourList();
            foreach (var c in ring.CreateContours(false)) list.Add(c);
            list.CalculateArea(false);
            // These contours are new, so the disabling above does not affect them; the one ring
            // counts as enabled.
            Assert.Equal(1, list.GetEnableCount());
            Assert.Single(list.ToBlobList());
        }

        [Fact]
        public void BarAndSquareShapeMeasurements()
        {
            // An 80 by 30 image holding a 50 by 6 horizontal bar with its top-left corner at (10,
            // 12).
            using var bar = ImageFactory.Box(80, 30, 10, 12, 50, 6);
            var contour = Assert.Single(bar.CreateContours(false));
            contour.CalculateLinearity(4);
            Assert.True(contour.Linearity.Rate > 0.9);
            contour.CalculateLineLength();
            Assert.InRange(contour.LineLength.Length, 47, 51);
            contour.CalculateLineWidth();
            Assert.InRange(contour.LineWidth.MaxWidth.Length, 4, 7);
            contour.CalculateLineSlope();
            // A horizontal line may come out near 0 or near 180 degrees, so both ends of the range
            // are accepted.
            Assert.True(contour.LineSlope.Slope < 2 || contour.LineSlope.Slope > 178);
            contour.CheckLineLength(40, 60, false);
            contour.CheckLineMinWidth(4, 7, false);
            // Found without the tree, the bar has no Holes: it counts as none.
            contour.CheckHoles(0, 0, false);
            contour.CalculateArea(true);
            Assert.True(contour.IsEnabled);
            Assert.True(contour.Area > 200);

            using var square = ImageFactory.Box(60, 60, 10, 10, 30, 30);
            var squareContour = Assert.Single(square.CreateContours(false));
            // The 30 by 30 square is approximated by 4 lines. With 4 lines required, the range 20
            // to 40 accepts it and the range 35 to 40 rejects it.
            squareContour.CalculatePolygonApproximation(4, false);
            Assert.Equal(4, squareContour.Polygon.LineCount);
            squareContour.CheckPolygonApproximation(4, 20, 40, false);
            Assert.True(squareContour.IsEnabled);
            squareContour.CheckPolygonApproximation(4, 35, 40, false);
            Assert.False(squareContour.IsEnabled);
        }

        [Fact]
        public void ContourPointsMeasureAPointList()
        {
            var corners = new List<PointD> { new PointD(0, 0), new PointD(10, 0), new PointD(10, 10), new PointD(0, 10) };
            using var points = new OpenCvContourPoints(corners);
            Assert.Equal(100, points.ContourArea());
            Assert.Equal(40, points.ArcLength(true));
            var centroid = points.Moments();
            Assert.Equal((5.0, 5.0), (centroid.X, centroid.Y));
            // Points 0 to 10 cover 11 pixels on each axis, so the bounding rectangle is 11 by 11
            // while the area and the side lengths use 10.
            Assert.Equal(new Rectangle(0, 0, 11, 11), points.CalculateBoundingRect().Rect);
            Assert.Equal(10, points.MinAreaRect().Width);
            // Half the diagonal of a 10 by 10 square: √200 / 2 ≈ 7.07.
            Assert.InRange(points.CalculateCircumscribedCircle().Radius, 7.0, 7.2);
            Assert.InRange(points.CalculateRoundness(RoundnessCenterType.LSC).Rate, 0.99, 1.0);
            // The hull is returned with one row per point, 4 for a square.
            Assert.Equal(4, points.ConvexHull().Height);
            var farthest = points.CalcFarthestDistancePointPair();
            // The farthest pair is a diagonal, √200 ≈ 14.14.
            Assert.InRange(farthest.Distance, 14.1, 14.2);
            var line = points.FitLine2D();
            // The direction vector (Vx, Vy) from the line fit has unit length.
            Assert.Equal(1, Math.Sqrt(line.Vx * line.Vx + line.Vy * line.Vy), 6);
            Assert.Equal(corners.Count, points.ToPoints().Count);
            // The filled square reaches its last row and column.
            using (var drawn = points.CreateDrawImage()) Assert.Equal((11, 11, 121), (drawn.Width, drawn.Height, drawn.CountNonZero()));

            // 36 points on an ellipse centred at (50, 50) with semi-axes 30 and 10, so its
            // diameters are 60 and 20 and its major axis is horizontal, giving a slope near 0 or
            // 180.
            var ellipsePoints = Enumerable.Range(0, 36).Select(i => new PointD(50 + 30 * Math.Cos(i * Math.PI / 18), 50 + 10 * Math.Sin(i * Math.PI / 18))).ToList();
            using var ellipse = new OpenCvContourPoints(ellipsePoints);
            var fitted = ellipse.CalcEllipse();
            Assert.InRange(fitted.LongDiameter.Length, 57, 63);
            Assert.InRange(fitted.ShortDiameter.Length, 17, 23);
            var slope = ellipse.CalcLineSlope().Slope;
            Assert.True(Math.Min(slope, 180 - slope) < 2);
        }

        [Fact]
        public void DrawingOntoAGrayImageUsesTheColoursLargestComponent()
        {
            using var canvas = Gray(50, 50, (x, y) => 0);
            canvas.DrawLine(new Point(0, 0), new Point(49, 0), Color.Red, 1);
            canvas.DrawPolyLines(new List<List<Point>> { new List<Point> { new Point(0, 10), new Point(49, 10) } }, false, Color.Red, 1);
            canvas.DrawCircle(new Circle(new PointD(25, 25), 5), Color.Red, -1);
            // Pure red has 255 as its largest component, so the line at y 0, the polyline at y 10
            // and the disc at (25, 25) all read 255, while (40, 40) stays 0.
            Assert.Equal((255, 255, 255, 0), (At(canvas, 30, 0), At(canvas, 30, 10), At(canvas, 25, 25), At(canvas, 40, 40)));

            // The trailing 30 and 0 act as an x and y offset: the ellipse is expected around (40,
            // 40), filled at (40, 43), with its own centre (10, 40) left clear.
            new Ellipse(new PointD(10, 40), new LineLength(4, new PointD(8, 40), new PointD(12, 40)), new LineLength(8, new PointD(10, 36), new PointD(10, 44)), 0)
                .Draw(canvas, Color.Red, -1, 30, 0);
            Assert.Equal((255, 0), (At(canvas, 40, 43), At(canvas, 10, 40)));

            using var ring = Ring();
            var contour = ring.CreateContours(true).Single();
            using var drawn = Gray(60, 60, (x, y) => 0);
            contour.Draw(drawn, Color.Red, 1);
            // A thickness of 1 draws only the outline: the top of the outer circle at (30, 10) is
            // set and the centre is not.
            Assert.Equal((255, 0), (At(drawn, 30, 10), At(drawn, 30, 30)));
            using var shifted = Gray(60, 60, (x, y) => 0);
            // The hole is drawn filled and moved 2 pixels right, so (32, 30) is set. (30, 15) lies
            // in the ring, not the hole, so it stays 0.
            contour.Holes.Draw(shifted, Color.Red, -1, 2, 0);
            Assert.Equal((255, 0), (At(shifted, 32, 30), At(shifted, 30, 15)));
            contour.CalculateConvexHull(0, -1);
            using var hull = Gray(60, 60, (x, y) => 0);
            contour.ConvexHull.Draw(hull, Color.Red, 1);
            Assert.Equal(255, At(hull, 30, 10));
            // The square with corners (1, 1) and (5, 5) has area 4·4 = 16; filling it covers (3,
            // 3) but not (7, 7).
            using var deficit = new DeficitMaxArea(new OpenCvContourPoints(new List<PointD> { new PointD(1, 1), new PointD(5, 1), new PointD(5, 5), new PointD(1, 5) }));
            Assert.Equal(16, deficit.Area);
            using var deficitImage = Gray(10, 10, (x, y) => 0);
            deficit.Draw(deficitImage, Color.Red, -1);
            Assert.Equal((255, 0), (At(deficitImage, 3, 3), At(deficitImage, 7, 7)));
        }
    }
}
