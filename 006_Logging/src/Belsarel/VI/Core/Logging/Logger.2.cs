/*
 * Declares the logging contract and the severity enum that it uses. Implementers expose an output
 * directory and settings, and accept whole entries or plain messages from Trace through Error.
 */
using System;

namespace Belsarel.VI.Core.Logging
{
    public interface ILogger
    {
        string OutputDirectoryPath { get; }
        ILogConfig Config { get; }
        /// <summary>
        /// Of the helpers, only Information and Error forward an isEvent flag; the others have no
        /// such parameter.
        /// </summary>
        void Log(LogEntry entry, bool isEvent = false);
        /// <summary>
        /// Localizable(false) marks each message parameter as text not meant for translation.
        /// </summary>
        void Debug([System.ComponentModel.Localizable(false)]string message, Exception exception = null);
        void Information([System.ComponentModel.Localizable(false)]string message, Exception exception = null, bool isEvent = false);
        void Warning([System.ComponentModel.Localizable(false)]string message, Exception exception = null);
        void Error([System.ComponentModel.Localizable(false)]string message, Exception exception = null, bool isEvent = false);
        void Trace([System.ComponentModel.Localizable(false)]string message, Exception exception = null);
        /// <summary>
        /// Unlike the nullable MinLogEventType in ILogConfig, this always takes a concrete level.
        /// </summary>
        void ChangeMinLogLevel(LoggingEventType minLogLevel);
        /// <summary>
        /// Settings are read through Config but replaced only through this method, since the
        /// property has no setter.
        /// </summary>
        void SetConfig(ILogConfig config);
    }
    /// <summary>
    /// ログレベルの列挙型
    /// </summary>
    public enum LoggingEventType
    {
        /// <summary>
        /// コード上のトレース情報
        /// </summary>
        Trace,
        /// <summary>
        /// プログラムのデバッグ向け情報
        /// </summary>
        Debug,
        /// <summary>
        /// システムに対するイベントとしての情報
        /// </summary>
        Information,
        /// <summary>
        /// エラーに至らなかった例外などの警告情報
        /// </summary>
        Warning,
        /// <summary>
        /// システムに対して報告すべきエラー情報
        /// </summary>
        Error,
        /// <summary>
        /// システムに致命的なエラーが発生した事が判明した情報
        /// </summary>
        Fatal,
    }
}
