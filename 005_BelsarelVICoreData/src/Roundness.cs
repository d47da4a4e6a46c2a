/*
 * Serializable roundness result: a rate together with the inner and outer circles it was measured
 * from.
 */
using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 円形度（内接円と外接円の半径比）
    /// </summary>
    [DataContract, Serializable]
    public class Roundness
    {
        /// <summary>
        /// 0 から 1 の円形度
        /// </summary>
        [DataMember(Name = "rate")]
        public double Rate { get; private set; }

        [DataMember(Name = "innerCircle")]
        public Circle InnerCircle { get; private set; }

        [DataMember(Name = "outerCircle")]
        public Circle OuterCircle { get; private set; }

        /// <summary>
        /// Values are stored without checks, so the rate is not forced into the range 0 to 1.
        /// </summary>
        public Roundness(double rate, Circle innerCircle, Circle outerCircle)
        {
            Rate = rate;
            InnerCircle = innerCircle;
            OuterCircle = outerCircle;
        }

        /// <summary>
        /// Each circle is cloned if present, and a null circle stays null.
        /// </summary>
        public Roundness Clone() => new Roundness(Rate, InnerCircle?.Clone(), OuterCircle?.Clone());
    }
}
