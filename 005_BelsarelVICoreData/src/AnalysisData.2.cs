using System;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 分析結果の抽象クラス
    /// </summary>
    public abstract class AnalysisData : IAnalysisData
    {
        /// <summary>
        /// データタイプ
        /// </summary>
        public DataType Type { get; protected set; }
    }
}
