using System;
using System.ComponentModel;

namespace Belsarel.VI.Core.Logging;

/// <summary>
/// 记录器界面。
/// </summary>
public interface ILogger
{
    /// <summary>
    /// 输出档地址。
    /// </summary>
    string OutputDirectoryPath
    {
        // Only a getter is exposed, so the implementation fixes the output location; callers using
        // this interface cannot change where entries are written.
        get;
    }

    /// <summary>
    /// 将指定记录输出。
    /// </summary>
    /// <param name="entry">要记录的项。</param>
    void Log(LogEntry entry);

    /// <summary>
    /// 输出调试。
    /// </summary>
    /// <param name="message">消息。</param>
    /// <param name="exception">异常。</param>
    void Debug([Localizable(false)] string message, Exception exception = null);

    /// <summary>
    /// 输出信息。
    /// </summary>
    /// <param name="message">消息。</param>
    /// <param name="exception">异常。</param>
    void Information([Localizable(false)] string message, Exception exception = null);

    /// <summary>
    /// 输出警告。
    /// </summary>
    /// <param name="message">消息。</param>
    /// <param name="exception">异常。</param>
    void Warning([Localizable(false)] string message, Exception exception = null);

    /// <summary>
    /// 输出错误。
    /// </summary>
    /// <param name="message">消息。</param>
    /// <param name="exception">异常。</param>
    void Error([Localizable(false)] string message, Exception exception = null);
}
