/*
 * Serializable pair of points with a distance and a direction angle, both computed again on each
 * read.
 */
using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 2点の組
    /// </summary>
    [DataContract, Serializable]
    public class PointPair
    {
        [DataMember(Name = "point0")]
        public PointD Point0 { get; private set; }

        [DataMember(Name = "point1")]
        public PointD Point1 { get; private set; }

        /// <summary>
        /// 2点間の距離
        /// </summary>
        public double Distance => Point0.CalculateDistance(Point1);

        /// <summary>
        /// Point0 から Point1 への向き（度、0 以上 360 未満、画像の上向きを正とする反時計回り）
        /// </summary>
        public double Angle
        {
            get
            {
                // Image y grows downward, so the atan2 result is negated to make angles
                // counterclockwise as seen on screen. If Point1 is directly above, atan2 gives -90
                // and this yields 90. If Point1 is directly below, it yields -90, which becomes
                // 270.
                var angle = -(Math.Atan2(Point1.Y - Point0.Y, Point1.X - Point0.X) * 180.0 / Math.PI);
                if (angle < 0) angle += 360.0;
                return angle % 360.0;
            }
        }

        public PointPair(PointD point0, PointD point1)
        {
            Point0 = point0;
            Point1 = point1;
        }

        /// <summary>
        /// Copies both points, so the clone shares no PointD object with the original.
        /// </summary>
        public PointPair Clone() => new PointPair(new PointD(Point0.X, Point0.Y), new PointD(Point1.X, Point1.Y));
    }
}
