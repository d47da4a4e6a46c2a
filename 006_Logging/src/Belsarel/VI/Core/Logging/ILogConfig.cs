namespace Belsarel.VI.Core.Logging
{
    /// <summary>
    /// Settings for minimum level and retention of old log files.
    /// </summary>
    public interface ILogConfig
    {
        /// <summary>
        /// 記録する最小のログレベルの取得・設定
        /// </summary>
        LoggingEventType? MinLogEventType { get; set; }
        /// <summary>
        /// 古いログをまとめて保存する際の最大数
        /// </summary>
        int MaxArchiveFiles { get; set; }
        /// <summary>
        /// あるログファイルの最大保存日数
        /// </summary>
        int MaxArchiveDays { get; set; }
        /// <summary>
        /// 古いファイルを最大保存日数で削除するかどうか
        /// </summary>
        bool IsEnabledArchiveDays { get; set; }
    }
}
