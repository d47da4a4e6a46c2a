/*
 * Declares the contract for a contour held as points, disposable like the images it sits beside,
 * with channel count, width and height matching IImage's members. Its queries return geometric
 * result types: bounding boxes, areas, moments, circles, fitted lines, hulls, polygons, ellipses
 * and line measures. Several methods return a new IContourPoints, and each of those is itself
 * IDisposable.
 */
using System;
using System.Collections.Generic;

namespace Belsarel.VI.Core.Data
{
    public interface IContourPoints : IDisposable
    {
        int ChannelNum { get; }
        int Width { get; }
        int Height { get; }
        IContourPoints CreateResizedImage(int width, int height);
        IBoundingBox CalculateBoundingRect();
        double ContourArea();
        PointD Moments();
        double ArcLength(bool closed);
        IBoundingBox MinAreaRect();
        /// <summary>
        /// The general roundness call takes a RoundnessCenterType, and the four methods below it
        /// each match one member of that enum.
        /// </summary>
        Roundness CalculateRoundness(RoundnessCenterType roundnessCenterType);
        Roundness CalculateRoundnessMZC();
        Roundness CalculateRoundnessLSC();
        Roundness CalculateRoundnessMIC();
        Roundness CalculateRoundnessMCC();
        Circle CalculateInscribedCircle(PointD startPoint);
        Circle CalculateCircumscribedCircle();
        Line2D FitLine2D();
        Linearity CalculateLinearity(double allowableDistance);
        IContourPoints ConvexHull();
        PointD CalculateNormalCrossPoint();
        void CheckLineLength(double minLength, double maxLength);
        ConvexHull CalculateConvexHull();
        LineLength CalcLineLength();
        Polygon CalcPolygonApproximation(int lineCount, bool isSmoothing);
        PointPair CalcFarthestDistancePointPair();
        LineSlope CalcLineSlope();
        Ellipse CalcEllipse();
        /// <summary>
        /// Takes the LineLength that CalcLineLength returns, so that call has to come first.
        /// </summary>
        LineWidth CalcLineWidth(LineLength lineLength);
        /// <summary>
        /// With the defaults, no offset is applied and steps is 1.
        /// </summary>
        List<PointD> ToPoints(int offsetX = 0, int offsetY = 0, int steps = 1);
        IContourPoints Clone();
    }
}
