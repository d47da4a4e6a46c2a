/*
 * Applies a ComparisonOperator to two IComparable values through one call to CompareTo on the left
 * value, then tests the sign of its result. For example, GreaterThan with 7 and 3 gives a positive
 * result, so it returns true. Any operator value outside the six handled cases throws
 * NotSupportedException.
 */
using System;

namespace Belsarel.VI.Core.Data
{
    public static class ComparisonOperatorExtensions
    {
        public static bool Evaluate<T>(this ComparisonOperator operatorType, T leftValue, T rightValue)
            where T : IComparable
        {
            // leftValue must not be null, since CompareTo is called on it in every case.
            switch (operatorType)
            {
                case ComparisonOperator.Equal:
                    return leftValue.CompareTo(rightValue) == 0;
                case ComparisonOperator.NotEqual:
                    return leftValue.CompareTo(rightValue) != 0;
                case ComparisonOperator.LessThan:
                    return leftValue.CompareTo(rightValue) < 0;
                case ComparisonOperator.LessThanOrEqual:
                    return leftValue.CompareTo(rightValue) <= 0;
                case ComparisonOperator.GreaterThan:
                    return leftValue.CompareTo(rightValue) > 0;
                case ComparisonOperator.GreaterThanOrEqual:
                    return leftValue.CompareTo(rightValue) >= 0;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
