/*
 * Same approach as ComparisonOperatorExtensions, but only the four ordering operators are handled;
 * equality and inequality are not members of this enum. Any other value, such as an out-of-range
 * integer cast to the enum, throws NotSupportedException.
 */
using System;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// ComparisonSizeLimitedOperator
    /// (比較演算子 サイズ比較のみ)
    /// </summary>
    public static class ComparisonSizeLimitedOperatorExtensions
    {
        /// <summary>
        /// (ジェネリック) 比較
        /// </summary>
        public static bool Evaluate<T>(this ComparisonSizeLimitedOperator operatorType, T leftValue, T rightValue)
            where T : IComparable
        {
            switch (operatorType)
            {
                case ComparisonSizeLimitedOperator.LessThan:
                    return leftValue.CompareTo(rightValue) < 0;
                case ComparisonSizeLimitedOperator.LessThanOrEqual:
                    return leftValue.CompareTo(rightValue) <= 0;
                case ComparisonSizeLimitedOperator.GreaterThan:
                    return leftValue.CompareTo(rightValue) > 0;
                case ComparisonSizeLimitedOperator.GreaterThanOrEqual:
                    // Example: GreaterThanOrEqual with 5 and 5 gives CompareTo = 0, so the result
                    // is true; GreaterThan with the same values is false.
                    return leftValue.CompareTo(rightValue) >= 0;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
