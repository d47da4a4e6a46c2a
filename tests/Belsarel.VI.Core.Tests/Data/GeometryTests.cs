/*
 * Checks BoundingBox rotation, projection, scaling, containment and equality, the line, point,
 * circle and ellipse helpers, the comparison operator enums and ComparisonBoundingBox cloning,
 * each against values worked by hand.
 */
using System.Collections.Generic;
using System.Drawing;
using Belsarel.VI.Core.Data;
using Xunit;

namespace Belsarel.VI.Core.Tests.Data
{
    public class GeometryTests
    {
        [Fact]
        public void BoundingBoxRotatesProjectsAndScales()
        {
            var box = new BoundingBox { Rect = new Rectangle(100, 100, 10, 20), Angle = 90 };
            // Turning the 10x20 box by 90 degrees swaps its sides to 20x10 and keeps its centre at
            // (105,110), so the rotated rectangle starts at (95,105).
            Assert.Equal(new Size(20, 10), box.GetRotatedSize());
            Assert.Equal(new Rectangle(95, 105, 20, 10), box.GetRotatedRectangle());
            // The inverse of 90 is 270, while an unrotated box stays at 0 rather than 360.
            Assert.Equal(270, box.CreateInverseAngle().Angle);
            Assert.Equal(0, new BoundingBox { Rect = box.Rect }.CreateInverseAngle().Angle);

            IBoundingBox square = new BoundingBox { Rect = new Rectangle(0, 0, 10, 10), Angle = 90 };
            // The point (10,5) lies 5 right of the square's centre (5,5); after the 90-degree turn
            // it lies 5 below it, at (5,10).
            var relative = square.CreateRotationPointBoundingBox(new PointD(10, 5));
            Assert.Equal(5, relative.X, 6);
            Assert.Equal(10, relative.Y, 6);
            var absolute = square.CreateRotationPointBoundingBox(new PointD(10, 5), isToOrigin: true);
            Assert.Equal(relative.X, absolute.X, 6);

            var gallery = new BoundingBox { Rect = new Rectangle(0, 0, 100, 100) };
            var projected = gallery.ProjectBoundingBox(new BoundingBox { Rect = new Rectangle(10, 20, 5, 5), Angle = 30 });
            Assert.Equal(new Rectangle(11, 19, 5, 5), projected.Rect);
            Assert.Equal(30, projected.Angle);

            var scaled = new BoundingBox { Rect = new Rectangle(1, 2, 3, 4) };
            // Scaling multiplies position and size alike, so (1,2,3,4) becomes (2,4,6,8).
            scaled.Scaling(2);
            Assert.Equal(new Rectangle(2, 4, 6, 8), scaled.Rect);
            Assert.False(scaled.IsTopLeft());
        }

        [Fact]
        public void BoundingBoxContainmentDistanceAndEquality()
        {
            var outer = new BoundingBox { Rect = new Rectangle(0, 0, 10, 10) };
            // An identical rectangle counts as contained, while (5,5,10,10) runs 5 past outer's
            // right and bottom edges.
            Assert.True(outer.ContainsArea(new BoundingBox { Rect = new Rectangle(0, 0, 10, 10) }));
            Assert.False(outer.ContainsArea(new BoundingBox { Rect = new Rectangle(5, 5, 10, 10) }));
            // The centre of (5,5,8,8) is (9,9), inside outer, though the rectangle itself reaches
            // past outer.
            Assert.True(outer.ContainsCenterPoint(new BoundingBox { Rect = new Rectangle(5, 5, 8, 8) }));
            // 5 matches the distance from (0,0) to (3,4), the two top-left corners, not the
            // distance between the centres.
            Assert.Equal(5, outer.GetDistance(new BoundingBox { Rect = new Rectangle(3, 4, 1, 1) }));

            var near = new BoundingBox { Rect = new Rectangle(2, 2, 4, 4) };
            var far = new BoundingBox { Rect = new Rectangle(6, 6, 4, 4) };
            // Both candidates have centres inside outer; near, listed second, is expected, its
            // centre (4,4) being closer to outer's (5,5) than far's (8,8).
            Assert.Same(near, outer.GetContainsCenterPointBoundingBox(new List<IBoundingBox> { far, near }));
            Assert.Null(outer.GetContainsCenterPointBoundingBox(new List<IBoundingBox>()));

            var clone = outer.Clone();
            Assert.True(outer.Equal(clone));
            clone.Angle = 1;
            Assert.False(outer.Equal(clone));
            // Equal also compares the angle, while EqualRect compares only the rectangle.
            Assert.True(outer.EqualRect(clone));
            Assert.Equal("X(0,0) Y(10,10)", outer.ToStringRegion());
            // A null argument throws ArgumentOutOfRangeException.
            Assert.Throws<System.ArgumentOutOfRangeException>(() => outer.Equal(null));
        }

        [Fact]
        public void LinesPointsCirclesAndEllipses()
        {
            var a = new Line(0, 0, 10, 10);
            var b = new Line(0, 10, 10, 0);
            a.Normalize();
            b.Normalize();
            // The two diagonals of the 10x10 square cross at its centre (5,5).
            var cross = a.CalculateCrossPoint(b);
            Assert.Equal(5, cross.X, 9);
            Assert.Equal(5, cross.Y, 9);
            // Two parallel horizontal lines have no crossing point, so null is expected.
            Assert.Null(new Line(0, 0, 1, 0).CalculateCrossPoint(new Line(0, 1, 1, 1)));

            var p = new PointD(3, 4);
            Assert.Equal(5, p.CalculateDistance(new PointD()));
            var diff = p.Diff(new PointD(1, 1));
            Assert.Equal((2.0, 3.0), (diff.X, diff.Y));
            // The foot of the perpendicular from (3,8) to the line y=5 is (3,5).
            var foot = new PointD(3, 8).CalculateNearestPointOnLine(new PointD(0, 5), new PointD(10, 5));
            Assert.Equal((3.0, 5.0), (foot.X, foot.Y));

            // Direction (1,0) through (0,5) is the horizontal line y=5, so (3,8) is 3 away and
            // FitSize(2) places the ends 2 either side of (0,5).
            var line = new Line2D(1, 0, 0, 5);
            Assert.Equal(3, line.Distance(new PointD(3, 8)), 6);
            line.FitSize(2.0, out var end0, out var end1);
            Assert.Equal((-2.0, 5.0, 2.0, 5.0), (end0.X, end0.Y, end1.X, end1.Y));
            line.ShiftVertical(2);
            Assert.Equal(7, line.Y1, 9);
            Assert.Equal(0, line.GetVectorAngle());

            var circle = new Circle(new PointD(1, 1), 2);
            var circleCopy = circle.Clone();
            circle.Shift(1, 2);
            Assert.Equal((2.0, 3.0), (circle.CenterPoint.X, circle.CenterPoint.Y));
            // The clone keeps (1,1) after the original shifts, so the two do not share a centre
            // point.
            Assert.Equal((1.0, 1.0), (circleCopy.CenterPoint.X, circleCopy.CenterPoint.Y));

            var ellipse = new Ellipse(new PointD(5, 5), new LineLength(2, new PointD(4, 5), new PointD(6, 5)), new LineLength(4, new PointD(5, 3), new PointD(5, 7)), 0);
            var copy = ellipse.Clone();
            ellipse.Shift(10, 0);
            Assert.Equal(15, ellipse.CenterPoint.X);
            // Shift moves the diameter endpoints too, 4 plus 10 giving 14, while the clone's
            // endpoint stays at 4.
            Assert.Equal(14, ellipse.ShortDiameter.Point0.X);
            Assert.Equal(5, copy.CenterPoint.X);
            Assert.Equal(4, copy.ShortDiameter.Point0.X);
        }

        [Fact]
        public void ComparisonOperatorsEvaluate()
        {
            Assert.True(ComparisonOperator.Equal.Evaluate(2, 2));
            Assert.True(ComparisonOperator.NotEqual.Evaluate(2, 3));
            Assert.True(ComparisonOperator.LessThan.Evaluate(2, 3));
            Assert.False(ComparisonOperator.LessThanOrEqual.Evaluate(4, 3));
            Assert.True(ComparisonOperator.GreaterThan.Evaluate(4.5, 3.0));
            Assert.True(ComparisonOperator.GreaterThanOrEqual.Evaluate(3, 3));
            Assert.True(ComparisonSizeLimitedOperator.LessThanOrEqual.Evaluate(3, 3));
            Assert.False(ComparisonSizeLimitedOperator.GreaterThan.Evaluate(3, 3));
            // An undefined enum value, here 99, throws NotSupportedException.
            Assert.Throws<System.NotSupportedException>(() => ((ComparisonOperator)99).Evaluate(1, 1));
        }

        [Fact]
        public void ComparisonBoundingBoxCloneKeepsId()
        {
            var original = new ComparisonBoundingBox(new BoundingBox { Rect = new Rectangle(0, 0, 4, 5) }) { Id = 7, IsEnabled = false };
            var clone = original.Clone();
            Assert.Equal(7, clone.Id);
            Assert.False(clone.IsEnabled);
            Assert.Equal(20, clone.Area);
            // Id, IsEnabled and the 4x5 area of 20 carry over, but the clone wraps its own
            // BoundingBox instance.
            Assert.NotSame(original.BoundingBox, clone.BoundingBox);
        }
    }
}
