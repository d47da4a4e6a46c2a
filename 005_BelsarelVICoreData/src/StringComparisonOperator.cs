/*
 * String matching by equality, containment or regular expression; most have an ordinal ignore-case
 * variant.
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
        RegularExpression,
    }
}
