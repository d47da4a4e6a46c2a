namespace Belsarel.VI.Core.Logging;

/// <summary>
/// 日志输出事件类型。
/// </summary>
public enum LoggingEventType
{
    /// <summary>
    /// 调试。
    /// </summary>
    Debug,

    /// <summary>
    /// 信息。
    /// </summary>
    Information,

    /// <summary>
    /// 警告。
    /// </summary>
    Warning,

    /// <summary>
    /// 错误。
    /// </summary>
    Error,

    /// <summary>
    /// 致命错误。
    /// </summary>
    Fatal
}
