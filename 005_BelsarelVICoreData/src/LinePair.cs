/*
 * Two directed segments and the angle between their directions.
 */
using System;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 2本の線分の組（線分0: start0→end0、線分1: start1→end1）
    /// </summary>
    public class LinePair
    {
        public PointD Start0 { get; }
        public PointD End0 { get; }
        public PointD Start1 { get; }
        public PointD End1 { get; }

        /// <summary>
        /// 2本の線分の向きがなす角度（度、0 以上 180 以下）
        /// </summary>
        public double Angle
        {
            get
            {
                // Diff returns end minus start, so the direction of each segment counts.
                var v0 = End0.Diff(Start0);
                var v1 = End1.Diff(Start1);
                var length = Math.Sqrt(v0.X * v0.X + v0.Y * v0.Y) * Math.Sqrt(v1.X * v1.X + v1.Y * v1.Y);
                // If either segment has zero length there is no direction, so this returns 0
                // instead of dividing by zero.
                if (length == 0) return 0;
                // Rounding can push the ratio just outside the range -1 to 1, where Acos returns
                // NaN; clamping prevents that. For example, v0 (1,0) and v1 (0,2) give 90 degrees,
                // and v1 (-1,0) gives 180 degrees, not 0.
                var cos = Math.Max(-1.0, Math.Min(1.0, (v0.X * v1.X + v0.Y * v1.Y) / length));
                return Math.Acos(cos) * 180.0 / Math.PI;
            }
        }

        public LinePair(PointD start0, PointD end0, PointD start1, PointD end1)
        {
            Start0 = start0;
            End0 = end0;
            Start1 = start1;
            End1 = end1;
        }
    }
}
