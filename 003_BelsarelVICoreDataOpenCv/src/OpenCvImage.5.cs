/*
 * Runs contour geometry on an OpenCvImage whose mat is either a binary image, for contour
 * extraction, or a single contour stored as one two-int point per row. CreateContours finds
 * contours and wraps each point list in a new OpenCvImage, so the other methods here (area,
 * moments, arc length, rotated rectangle, circles, fitted line, hull) can be run on it. Failures
 * inside each try block are logged and rethrown. CalculateRoundness seeds an iterative
 * inscribed-circle search at the circumscribed circle's center. CheckLineLength swaps the mat
 * field in place, so later calls see only the filtered points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using OpenCvSharp;
using OpenCvSharp.Extensions;

namespace Belsarel.VI.Core.Data.OpenCv
{
    public partial class OpenCvImage : Data.Image
    {
        public override IList<IContour> CreateContours(IImage mask, bool useTree)
        {
            Mat[] contours = null;
            List<IContour> listOfContour = null;
            try
            {
                contours = Array.Empty<Mat>();
                using (var hierarchy = new Mat())
                {
                    // Tree mode records full nesting in the hierarchy; External returns only
                    // outermost contours, and the hierarchy is not consulted. ApproxNone keeps
                    // every boundary pixel, so point-by-point methods such as
                    // CalculateInscribedCircle and CalculateLinearity see the whole outline.
                    var mode = useTree ? RetrievalModes.Tree : RetrievalModes.External;
                    mat.FindContours(out contours, hierarchy, mode, ContourApproximationModes.ApproxNone);
                    listOfContour = new List<IContour>();
                    if (!useTree)
                    {
                        // Each contour is measured with MinAreaRect, whose width and height are
                        // truncated to int, so a sliver 0.9 pixels wide is dropped. The stored
                        // copy is a clone because the Mats from FindContours are disposed in the
                        // finally block.
                        listOfContour.AddRange(contours
                            .Select(contour => new { contour, rect = new OpenCvImage(contour).MinAreaRect() })
                            .Where(a => a.rect.Width > 0 && a.rect.Height > 0)
                            .Select(a => new Contour(new OpenCvImage(a.contour.Clone()), null)));
                        return listOfContour;
                    }

                    // Each hierarchy entry is a Vec4i of (next, previous, first child, parent);
                    // Item3 is the parent index and is negative for top-level contours, which
                    // become the keys here.
                    var parents = new Dictionary<int, List<IImage>>();
                    for (var i = 0; i < contours.Length; i++)
                        if (hierarchy.At<Vec4i>(0, i).Item3 < 0)
                            parents.Add(i, new List<IImage>());

                    // Only children of top-level contours are collected. For an outline 0, a hole
                    // 1 with parent 0 and an island 2 with parent 1, parents becomes {0: [1]}, and
                    // 2 is skipped because 1 is not a key.
                    for (var i = 0; i < contours.Length; i++)
                    {
                        var parentId = hierarchy.At<Vec4i>(0, i).Item3;
                        if (parentId >= 0 && parents.ContainsKey(parentId))
                            parents[parentId].Add(new OpenCvImage(contours[i].Clone()));
                    }
                    // Each surviving top-level contour is paired with its cloned child outlines,
                    // wrapped as Holes; the same zero-size rectangle test as the External path
                    // decides which outlines are kept.
                    listOfContour.AddRange(
                        parents
                        .Select(parentChild => new { parentChild, contour = contours[parentChild.Key] })
                        .Select(a => new { a, rect = new OpenCvImage(a.contour).MinAreaRect() })
                        .Where(a => a.rect.Width > 0 && a.rect.Height > 0)
                        .Select(a => new { a, child = a.a.parentChild.Value })
                        .Select(a => new Contour(new OpenCvImage(a.a.a.contour.Clone()), new Holes(a.child))));
                    return listOfContour;
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("CreateContours에 문제가 생겼습니다. 자세한 사항은 로그를 참고하세요", e);
                // Contours already built are disposed before rethrowing, so a failing call does
                // not hand out partial results.
                if (listOfContour != null)
                    foreach (var item in listOfContour)
                        (item as IDisposable)?.Dispose();
                throw;
            }
            finally
            {
                // The raw contour Mats are disposed on success as well, which is why every stored
                // contour above was cloned first.
                if (contours != null)
                    foreach (var item in contours)
                        item?.Dispose();
            }
        }
        public override double ContourArea()
        {
            try
            {
                return mat.ContourArea();
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("ContourArea에 문제가 생겼습니다. 자세한 사항은 로그를 참고하세요", e);
                throw;
            }
        }
        /// <summary>
        /// Returns the centroid (M10/M00, M01/M00), or null when the zeroth moment is zero. For the
        /// square (0,0),(2,0),(2,2),(0,2), M00 is 4 and the centroid is (1,1).
        /// </summary>
        public override PointD Moments()
        {
            try
            {
                var moments = mat.Moments();
                return moments.M00 == 0 ? null : new PointD(moments.M10 / moments.M00, moments.M01 / moments.M00);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("Moments에 문제가 생겼습니다. 자세한 사항은 로그를 참고하세요", e);
                throw;
            }
        }
        /// <summary>
        /// With closed true, the segment from the last point back to the first is included in the
        /// length.
        /// </summary>
        public override double ArcLength(bool closed)
        {
            try
            {
                return mat.ArcLength(closed);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("ArcLength에 문제가 생겼습니다. 자세한 사항은 로그를 참고하세요", e);
                throw;
            }
        }
        /// <summary>
        /// Converts the rotated rectangle to an axis-aligned Rectangle of the same size around the
        /// same center, with the angle kept separately. Values are truncated to int: center (10.5,
        /// 4.2) and size 5x3 give x 8, y 2, w 5, h 3.
        /// </summary>
        public override IBoundingBox MinAreaRect()
        {
            try
            {
                var rect = mat.MinAreaRect();
                var x = (int)(rect.Center.X - rect.Size.Width / 2);
                var y = (int)(rect.Center.Y - rect.Size.Height / 2);
                var w = (int)rect.Size.Width;
                var h = (int)rect.Size.Height;
                return new BoundingBox { Rect = new Rectangle(x, y, w, h), Angle = rect.Angle };
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("MinAreaRect에 문제가 생겼습니다. 자세한 사항은 로그를 참고하세요", e);
                throw;
            }
        }
        /// <summary>
        /// Roundness is the inscribed radius divided by the circumscribed radius, clamped to [0,
        /// 1]. A zero circumscribed radius yields 0 instead of a division by zero.
        /// </summary>
        public override Roundness CalculateRoundness()
        {
            try
            {
                const int maxDivSameCount = 1000;
                Circle circumscribed;
                Circle inscribed;
                // The inscribed search costs one pass over every point per epoch, for up to 1000
                // epochs. Large point lists are therefore resized first. Because resizeScale is at
                // least Height/1000 + 1, scaleFactor stays below 1000.
                if (Height >= maxDivSameCount)
                {
                    var resizeScale = (Height / maxDivSameCount) + 1;
                    var scaleFactor = Height / resizeScale;
                    using (var resized = CreateResizedImage(1, scaleFactor, ResizeMode.Cubic))
                    {
                        circumscribed = resized.CalculateCircumscribedCircle();
                        // The inscribed search starts from the circumscribed center, which lies
                        // inside or near the shape.
                        inscribed = resized.CalculateInscribedCircle(circumscribed.CenterPoint);
                    }
                }
                else
                {
                    circumscribed = CalculateCircumscribedCircle();
                    inscribed = CalculateInscribedCircle(circumscribed.CenterPoint);
                }

                if (circumscribed.Radius == 0)
                    return new Roundness(0, inscribed, circumscribed);
                return new Roundness(Math.Max(Math.Min(inscribed.Radius / circumscribed.Radius, 1), 0), inscribed,
                    circumscribed);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("CalculateRoundness에 문제가 생겼습니다. 자세한 사항은 로그를 참고하세요", e);
                throw;
            }
        }

        /// <summary>
        /// Gives the unit vector from a to b, or the zero vector when the points coincide, so there
        /// is no division by zero.
        /// </summary>
        static private Point2d UnitDirection(Point2d a, Point2d b)
        {
            var sub = b.Subtract(a);
            var length = Math.Sqrt(sub.DotProduct(sub));
            return length != 0 ? sub.Multiply(1.0 / length) : new Point2d(0, 0);
        }

        /// <summary>
        /// Climbs toward the point farthest from the outline. Each epoch finds the nearest outline
        /// distance and keeps the search point if that distance did not shrink. It then moves the
        /// point by the average unit vector pointing away from outline points within 1 pixel of
        /// that distance. The loop stops after 1000 epochs, when clearance drops, or when no near
        /// points remain.
        /// </summary>
        public override Circle CalculateInscribedCircle(PointD startPoint)
        {
            if (startPoint == null) throw new ArgumentNullException(nameof(startPoint));

            try
            {
                var outline = new List<Point2d>();
                for (var i = 0; i < Height; i++)
                {
                    var (x, y) = mat.At<Vec2i>(i);
                    var point = new Point2d(x, y);
                    outline.Add(point);
                }

                var epochs = 0;
                var searchPoint = new Point2d(startPoint.X, startPoint.Y);
                var resultCenterPoint = new Point2d(startPoint.X, startPoint.Y);
                var resultDistance = 0.0;
                while (epochs < 1000)
                {
                    var minDistance = double.MaxValue;
                    var distancePoints = new List<Tuple<Point2d, double>>();
                    foreach (var outlinePoint in outline)
                    {
                        var distance = searchPoint.DistanceTo(outlinePoint);
                        distancePoints.Add(new Tuple<Point2d, double>(outlinePoint, distance));
                        if (distance < minDistance) minDistance = distance;
                    }

                    // A step that reduced clearance is rejected, and the previous best is
                    // returned. Equal clearance keeps looping.
                    if (minDistance < resultDistance) break;

                    resultCenterPoint = searchPoint;
                    resultDistance = minDistance;

                    // With an empty outline, minDistance stays double.MaxValue and becomes
                    // resultDistance, and the loop ends at the check below.
                    var innerPoints = distancePoints
                        .Where(distancePoint => distancePoint.Item2 < minDistance + 1)
                        .Select(distancePoint => distancePoint.Item1)
                        .ToList();
                    if (!innerPoints.Any()) break;

                    var vectorSum = new PointD();
                    // Trace with outline points (0,5) and (10,5), starting at (4,5): the distances
                    // are 4 and 6, so only (0,5) is near and the point moves +1 in x to (5,5).
                    // Next, both are at 5, their vectors (+1,0) and (-1,0) cancel, and the point
                    // stays there until the epoch limit.
                    foreach (var vector in innerPoints.Select(innerPoint => UnitDirection(innerPoint, searchPoint)))
                    {
                        vectorSum.X += vector.X * 1;
                        vectorSum.Y += vector.Y * 1;
                    }

                    // Averaging limits each move to at most one pixel.
                    searchPoint.X += vectorSum.X / Math.Max(innerPoints.Count, 1);
                    searchPoint.Y += vectorSum.Y / Math.Max(innerPoints.Count, 1);

                    epochs++;
                }

                return new Circle(new PointD(resultCenterPoint.X, resultCenterPoint.Y), (float)resultDistance);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("CalculateIncircleCircle에 문제가 생겼습니다. 자세한 사항은 로그를 참고하세요", e);
                throw;
            }
        }

        public override Circle CalculateCircumscribedCircle()
        {
            try
            {
                mat.MinEnclosingCircle(out Point2f center, out var radius);
                return new Circle(new PointD(center.X, center.Y), radius);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("CalculateCircumscribedCircle에 문제가 생겼습니다. 자세한 사항은 로그를 참고하세요", e);
                throw;
            }
        }

        /// <summary>
        /// The fitted line is returned as a direction (Vx, Vy) and a point on the line (X1, Y1).
        /// </summary>
        public override Line2D FitLine2D()
        {
            try
            {
                var line2D = mat.FitLine2D();
                return new Line2D(line2D.Vx, line2D.Vy, line2D.X1, line2D.Y1);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("FitLine2D에 문제가 생겼습니다. 자세한 사항은 로그를 참고하세요", e);
                throw;
            }
        }

        /// <summary>
        /// Linearity is the fraction of contour points within allowableDistance of the fitted line.
        /// For example, 7 of 10 points gives 0.7. Half the bounding-box diagonal is passed along
        /// with it.
        /// </summary>
        public override Linearity CalculateLinearity(double allowableDistance)
        {
            try
            {
                var rect = mat.BoundingRect();
                // A 6x8 bounding box gives a diagonal of 10, so sqrt is 5.
                var sqrt = Math.Sqrt(rect.Width * rect.Width + rect.Height * rect.Height) * 0.5;
                var line = FitLine2D();
                var line2D = new OpenCvSharp.Line2D(line.Vx, line.Vy, line.X1, line.Y1);
                // width holds mat.Height, the number of stored points; zero points returns a ratio
                // of 0 instead of dividing by zero.
                var width = mat.Height;
                if (width <= 0) return new Linearity(0, line, allowableDistance, sqrt);

                var cnt = 0;
                for (var i = 0; i < width; i++)
                {
                    var (x, y) = mat.At<Vec2i>(i);

                    if (line2D.Distance(new OpenCvSharp.Point(x, y)) <= allowableDistance)
                        cnt++;
                }
                return new Linearity((double)cnt / width, line, allowableDistance, sqrt);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("CalculateLinearity에 문제가 생겼습니다. 자세한 사항은 로그를 참고하세요", e);
                throw;
            }
        }

        public override IImage ConvexHull()
        {
            try
            {
                return new OpenCvImage(mat.ConvexHull());
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("ConvexHull에 문제가 생겼습니다. 자세한 사항은 로그를 참고하세요", e);
                throw;
            }
        }

        /// <summary>
        /// Estimates a center from the perpendicular bisectors of edges between consecutive points,
        /// wrapping from the last point to the first. It intersects every pair of bisectors and
        /// returns the intersection with the most other intersections within 10 pixels. Returns
        /// null with fewer than 2 points, fewer than 2 usable edges, or no intersections.
        /// </summary>
        public override PointD CalculateNormalCrossPoint()
        {
            try
            {
                var contourPoints = new List<OpenCvSharp.Point2d>();
                for (var rows = 0; rows < Height; rows++)
                {
                    var (x, y) = mat.At<Vec2i>(rows);
                    var p = new OpenCvSharp.Point2d(x, y);
                    contourPoints.Add(p);
                }
                if (contourPoints.Count < 2) return null;

                var lineList = new List<Line>();
                for (var i = 0; i < contourPoints.Count; i++)
                {
                    var p1 = contourPoints[i];
                    var p2 = contourPoints[(i + 1) % contourPoints.Count];
                    var distance = p1.DistanceTo(p2);
                    // Edges shorter than 10 or longer than 300 are not used for bisectors.
                    if (distance < 10) continue;
                    if (distance > 300) continue;
                    var multiPed = p2.Add(p1);
                    var center = multiPed.Multiply(0.5);

                    // b is the edge direction rotated by 90 degrees, so the line runs from the
                    // edge midpoint along its normal for one edge length.
                    var a = UnitDirection(p1, p2);
                    var b = new Point2d(-a.Y, a.X);
                    var c = b.Multiply(distance);
                    var d = center.Add(c);
                    var line = new Line(center.X, center.Y, d.X, d.Y);
                    line.Normalize();
                    lineList.Add(line);
                }
                if (lineList.Count < 2) return null;

                var confrontationPoints = new List<OpenCvSharp.Point2d>();
                for (var i = 0; i < lineList.Count; i++)
                for (var j = i + 1; j < lineList.Count; j++)
                {
                    var result = lineList[i].CalculateCrossPoint(lineList[j]);
                    if (result != null)
                        confrontationPoints.Add(new OpenCvSharp.Point2d(result.X, result.Y));
                }
                if (confrontationPoints.Count < 1) return null;

                // close[i] counts the other intersections within 10 pixels of intersection i.
                // IndexOf picks the first index when counts tie.
                var close = confrontationPoints.Select(point => 0).ToList();
                for (var i = 0; i < confrontationPoints.Count; ++i)
                    for (var j = 0; j < confrontationPoints.Count; ++j)
                    {
                        if (i == j) continue;
                        var p1 = confrontationPoints[i];
                        if (p1.DistanceTo(confrontationPoints[j]) > 10) continue;
                        close[i] = close[i] + 1;
                    }

                var maxIndex = close.IndexOf(close.Max());
                var result2 = confrontationPoints[maxIndex];
                return new PointD(result2.X, result2.Y);
            }

            catch (Exception e)
            {
                LogManager.Logger.Error("CalculateNormalCrossPoint에 문제가 생겼습니다. 자세한 사항은 로그를 참고하세요", e);
                throw;
            }
        }

        /// <summary>
        /// Keeps only points that start or end an edge whose length is at least minLength and, when
        /// maxLength is positive, at most maxLength; edges include the one from the last point back
        /// to the first. Points A(0,0), B(3,0), C(3,4) with minLength 4 drop AB (3), keep BC (4)
        /// and CA (5), and produce [B, C, A] without duplicates.
        /// </summary>
        public override void CheckLineLength(double minLength, double maxLength)
        {
            Mat temp = null;
            try
            {
                var newData = new List<Vec2i>();

                for (var i = 0; i < Height; ++i)
                {
                    var start = mat.At<Vec2i>(i);
                    var end = mat.At<Vec2i>((i + 1) % Height);

                    var (aa, bb) = start;
                    var (cc, dd) = end;

                    var a = (float)aa;
                    var b = (float)bb;
                    var c = (float)cc;
                    var d = (float)dd;

                    var p1 = new Point2f(a, b);
                    var p2 = new Point2f(c, d);

                    var distance = p1.DistanceTo(p2);
                    if (distance < minLength) continue;
                    if (maxLength > 0 && distance > maxLength) continue;
                    if (!newData.Contains(start)) newData.Add(start);
                    if (!newData.Contains(end)) newData.Add(end);
                }

                // The filtered Mat keeps the source column count and type and writes one point per
                // row into column 0. mat is swapped only after it is filled, so an exception
                // leaves the original points in place.
                var filtered = new Mat(newData.Count, mat.Cols, mat.Type());
                for (var i = 0; i < newData.Count; ++i)
                    filtered.Set(i, 0, newData[i]);
                temp = mat;
                mat = filtered;
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("CheckLineLength에 문제가 생겼습니다. 자세한 사항은 로그를 참고하세요", e);
                throw;
            }
            finally
            {
                // temp holds the old mat only after a successful swap, so just the replaced Mat is
                // released.
                temp?.Dispose();
            }
        }

        public override ConvexHull CalculateConvexHull()
        {
            try
            {
                return new ConvexHull(ConvexHull());
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("CalculateConvexHull에 문제가 생겼습니다. 자세한 사항은 로그를 참고하세요", e);
                throw;
            }
        }
        /// <summary>
        /// The distance and both endpoints of the pair from ExtractMinMaxPointPair are passed into
        /// LineLength.
        /// </summary>
        public override LineLength CalcLineLength()
        {
            try
            {
                var pp = ExtractMinMaxPointPair();
                return new LineLength(pp.Distance, pp.Point0, pp.Point1);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("CalcLineLength에 문제가 생겼습니다. 자세한 사항은 로그를 참고하세요", e);
                throw;
            }
        }
    }
}
