using System;

namespace Belsarel.VI.Core.Logging
{
    /// <summary>
    /// Defines a simple logging facility, which writes to the standard Console.
    /// </summary>
    public class Logger : ILogger
    {
        // properties

        /// <summary>
        /// The path to the directory where logs will be stored.
        /// </summary>
        public virtual String OutputDirectoryPath { get; protected set; } = "";

        // methods

        /// <summary>
        /// Logs the specified message.
        /// </summary>
        /// <param name="entry">The log entry to be recorded.</param>
        public virtual void Log(LogEntry entry)
            => Console.WriteLine
            (
                  DateTime.Now.ToString("o")
                +   " | " 
                +   entry.Severity.ToString()
                +   " | " + entry.Message + " | " + entry.Exception?.ToString()
            );


        /// <see cref="ILogger.Debug(String, Exception)" />
        public virtual void Debug(String message, Exception exception = null) => Log(new LogEntry(LoggingEventType.Debug, message, exception));

        /// <see cref="ILogger.Information(String, Exception)" />
        public virtual void Information(String message, Exception exception = null) => Log(new LogEntry(LoggingEventType.Information, message, exception));

        /// <see cref="ILogger.Warning(String, Exception)" />
        public virtual void Warning(String message, Exception exception = null) => Log(new LogEntry(LoggingEventType.Warning, message, exception));

        /// <see cref="ILogger.Error(String, Exception)" />
        public virtual void Error(String message, Exception exception = null) => Log(new LogEntry(LoggingEventType.Error, message, exception));
    } // public class Logger : ILogger

} // namespace Belsarel.VI.Core.Logging
