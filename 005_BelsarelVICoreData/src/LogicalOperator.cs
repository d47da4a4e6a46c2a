/*
 * Selects whether conditions are combined with And or with Or.
 */
namespace Belsarel.VI.Core.Data
{
    /// <summary>論理演算子</summary>
    public enum LogicalOperator
    {
        And,
        Or,
    }
}
