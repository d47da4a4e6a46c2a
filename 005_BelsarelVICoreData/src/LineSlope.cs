/*
 * Serializable slope in degrees together with the two endpoints of its line. Clone copies both
 * points, so the copy shares no PointD object with the original.
 */
using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 近似直線の傾き（度）とその端点
    /// </summary>
    [DataContract, Serializable]
    public class LineSlope
    {
        [DataMember(Name = "slope")]
        public double Slope { get; private set; }

        [DataMember(Name = "point0")]
        public PointD Point0 { get; private set; }

        [DataMember(Name = "point1")]
        public PointD Point1 { get; private set; }

        public LineSlope(double slope, PointD point0, PointD point1)
        {
            Slope = slope;
            Point0 = point0;
            Point1 = point1;
        }

        public LineSlope Clone() => new LineSlope(Slope, new PointD(Point0.X, Point0.Y), new PointD(Point1.X, Point1.Y));
    }
}
