/*
 * Serializable record of a segment between two points together with a length that is stored as
 * given, never recomputed from the points.
 */
using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 2点間の線分とその長さ
    /// </summary>
    [DataContract, Serializable]
    public class LineLength
    {
        [DataMember(Name = "length")]
        public double Length { get; private set; }

        [DataMember(Name = "point0")]
        public PointD Point0 { get; private set; }

        [DataMember(Name = "point1")]
        public PointD Point1 { get; private set; }

        public LineLength(double length, PointD point0, PointD point1)
        {
            Length = length;
            Point0 = point0;
            Point1 = point1;
        }

        /// <summary>
        /// Moves the existing PointD objects in place, so anything else holding the same points
        /// sees them move too. Length is not changed, which stays correct because a translation
        /// does not change distance.
        /// </summary>
        public void Shift(double shiftX, double shiftY)
        {
            Point0.X += shiftX;
            Point0.Y += shiftY;
            Point1.X += shiftX;
            Point1.Y += shiftY;
        }

        /// <summary>
        /// Copies both points, so shifting the clone leaves the original untouched.
        /// </summary>
        public LineLength Clone() => new LineLength(Length, new PointD(Point0.X, Point0.Y), new PointD(Point1.X, Point1.Y));
    }
}
