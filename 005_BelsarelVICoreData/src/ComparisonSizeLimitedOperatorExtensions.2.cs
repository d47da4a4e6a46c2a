/*
 * Applies only the four ordering relations of ComparisonSizeLimitedOperator, each by testing the
 * sign of leftValue.CompareTo(rightValue). For example, LessThanOrEqual with 5 and 5 gives zero,
 * so it returns true. Any other operator value throws NotSupportedException.
 */
using System;

namespace Belsarel.VI.Core.Data
{
    public static class ComparisonSizeLimitedOperatorExtensions
    {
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
                    return leftValue.CompareTo(rightValue) >= 0;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
