/*
 * Evaluates "leftValue operator rightValue" through IComparable.CompareTo, so the result follows
 * T's own ordering. An operator value outside the six handled cases throws NotSupportedException,
 * and a null leftValue throws NullReferenceException.
 */
using System;

namespace Belsarel.VI.Core.Data
{
    public static class ComparisonOperatorExtensions
    {
        public static bool Evaluate<T>(this ComparisonOperator operatorType, T leftValue, T rightValue)
            where T : IComparable
        {
            switch (operatorType)
            {
                case ComparisonOperator.Equal:
                    return 0 == leftValue.CompareTo(rightValue);
                case ComparisonOperator.NotEqual:
                    return leftValue.CompareTo(rightValue) != 0;
                case ComparisonOperator.LessThan:
                    // Example: Evaluate(LessThan, 3, 5) calls 3.CompareTo(5), which is negative,
                    // so the result is true.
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
