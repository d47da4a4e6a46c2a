namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 分析結果のデータタイプ
    /// </summary>
    public enum DataType
    {
        Image,
    }
}
