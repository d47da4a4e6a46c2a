/*
 * Lists nine string tests: equality and inclusion, their negations, ordinal ignore-case variants,
 * and a regular expression.
 */
namespace Belsarel.VI.Core.Data
{
    public enum StringComparisonOperator
    {
        Equal,
        EqualOrdinalIgnoreCase,
        NotEqual,
        NotEqualOrdinalIgnoreCase,
        Include,
        IncludeOrdinalIgnoreCase,
        NotInclude,
        NotIncludeOrdinalIgnoreCase,
        RegularExpression
    }
}
