/*
 * Mutable point with double coordinates that DataContract can serialize, with helpers for
 * differences, distances and perpendicular projection. It is a class, so assigning it shares one
 * object; LineLength.Shift relies on this when it moves points in place.
 */
using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 倍精度の座標点クラス
    /// </summary>
    [DataContract, Serializable]
    public class PointD
    {
        [DataMember(Name = "x")]
        public double X { get; set; }

        [DataMember(Name = "y")]
        public double Y { get; set; }

        /// <summary>
        /// Leaves both coordinates at 0.
        /// </summary>
        public PointD() { }

        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// 指定した点からこの点への差分ベクトルを求める
        /// </summary>
        public PointD Diff(PointD point)
        {
            if (point == null) throw new ArgumentNullException(nameof(point));
            // Returns this point minus the argument; for example, (5,3).Diff((2,1)) gives (3,2).
            return new PointD(X - point.X, Y - point.Y);
        }

        /// <summary>
        /// 指定した点との距離を求める
        /// </summary>
        public double CalculateDistance(PointD point)
        {
            if (point == null) throw new ArgumentNullException(nameof(point));
            return Math.Sqrt((X - point.X) * (X - point.X) + (Y - point.Y) * (Y - point.Y));
        }

        /// <summary>
        /// 2点を通る直線上で、この点に最も近い点（垂線の足）を求める
        /// </summary>
        public PointD CalculateNearestPointOnLine(PointD linePoint0, PointD linePoint1)
        {
            if (linePoint0 == null) throw new ArgumentNullException(nameof(linePoint0));
            if (linePoint1 == null) throw new ArgumentNullException(nameof(linePoint1));
            var dx = linePoint1.X - linePoint0.X;
            var dy = linePoint1.Y - linePoint0.Y;
            var lengthSquared = dx * dx + dy * dy;
            // When both line points are equal the line is undefined, so a copy of linePoint0 is
            // returned.
            if (lengthSquared == 0)
                return new PointD(linePoint0.X, linePoint0.Y);
            // t is the projection parameter along the line and is not clamped, so the result can
            // lie beyond either end point. For example, line (0,0)–(2,0) and point (3,1) give t =
            // 1.5 and the result (3,0).
            var t = ((X - linePoint0.X) * dx + (Y - linePoint0.Y) * dy) / lengthSquared;
            return new PointD(linePoint0.X + t * dx, linePoint0.Y + t * dy);
        }

        /// <summary>
        /// The doubles are formatted with the current culture, so the decimal separator may be a
        /// comma.
        /// </summary>
        public override string ToString() => $"({X}, {Y})";
    }
}
