using System;

namespace Belsarel.VI.Core.Logging
{
    /// <summary>
    /// Represents a log record.
    /// </summary>
    public class LogEntry
    {
        // constructors

        /// <summary>
        /// Initializes the new log entry with the given logging event type, message text and exception.
        /// </summary>
        /// <param name="severity">Log event type (i.e. verbosity level).</param>
        /// <param name="message">Log message text.</param>
        /// <param name="exception">Optional exception, associated with the log record.</param>
        public LogEntry(LoggingEventType severity, String message, Exception exception = null)
        {
            Severity = severity;
            // A null message throws ArgumentNullException, so every entry carries text; an empty
            // string is still accepted.
            Message = message ?? throw new ArgumentNullException("message");
            // Exception may stay null; the console Logger then leaves the field after the last
            // separator empty.
            Exception = exception;
        }

        // readonly fields

        /// <summary>
        /// Log event type (i.e. verbosity level).
        /// </summary>
        public readonly LoggingEventType Severity;

        /// <summary>
        /// Log message text.
        /// </summary>
        public readonly String Message;

        /// <summary>
        /// Exception, associated with this record (if any).
        /// </summary>
        public readonly Exception Exception;

    } // class LogEntry

} // namespace Belsarel.VI.Core.Logging
