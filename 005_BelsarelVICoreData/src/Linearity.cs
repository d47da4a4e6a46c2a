/*
 * Serializable result of a linearity measurement: the rate, the fitted line, the allowed distance,
 * half of the diagonal used as the drawing length, and the largest distance found.
 */
using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 直線度（近似直線から許容距離内にある点の割合）
    /// </summary>
    [DataContract, Serializable]
    public class Linearity
    {
        /// <summary>
        /// 0 から 1 の直線度
        /// </summary>
        [DataMember(Name = "rate")]
        public double Rate { get; private set; }

        [DataMember(Name = "line")]
        public Line2D Line { get; private set; }

        [DataMember(Name = "allowableDistance")]
        public double AllowableDistance { get; private set; }

        /// <summary>
        /// 外接矩形の対角線長の半分（直線の描画長）
        /// </summary>
        [DataMember(Name = "halfDiagonal")]
        public double HalfDiagonal { get; private set; }

        /// <summary>
        /// Stored as given; no relation to AllowableDistance or Rate is enforced here.
        /// </summary>
        [DataMember(Name = "maxDistance")]
        public double MaxDistance { get; private set; }

        /// <summary>
        /// Values are stored without validation, so Rate is not checked against the 0 to 1 range.
        /// </summary>
        public Linearity(double rate, Line2D line, double allowableDistance, double halfDiagonal, double maxDistance)
        {
            Rate = rate;
            Line = line;
            AllowableDistance = allowableDistance;
            HalfDiagonal = halfDiagonal;
            MaxDistance = maxDistance;
        }

        /// <summary>
        /// A null Line stays null in the clone; every other value is a plain copy.
        /// </summary>
        public Linearity Clone() => new Linearity(Rate, Line?.Clone(), AllowableDistance, HalfDiagonal, MaxDistance);
    }
}
