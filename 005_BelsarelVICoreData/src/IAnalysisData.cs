namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 分析結果のインターフェース
    /// </summary>
    public interface IAnalysisData
    {
        /// <summary>
        /// データタイプ
        /// </summary>
        DataType Type { get; }
    }
}
