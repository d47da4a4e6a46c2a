/*
 * Base class for analysis results that exposes a DataType only subclasses can set.
 */
namespace Belsarel.VI.Core.Data
{
    public abstract class AnalysisData : IAnalysisData
    {
        public DataType Type { get; protected set; }
    }
}
