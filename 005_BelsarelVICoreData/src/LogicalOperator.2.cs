/*
 * Offers two ways to combine conditions, with And as the zero default.
 */
namespace Belsarel.VI.Core.Data
{
    public enum LogicalOperator
    {
        And,
        Or
    }
}
