/*
 * Immutable record of one log event: its severity, a required message and an optional exception.
 */
using System;

namespace Belsarel.VI.Core.Logging
{
    public class LogEntry
    {
        public readonly LoggingEventType Severity;
        public readonly string Message;
        public readonly Exception Exception;
        public LogEntry(LoggingEventType severity, string message, Exception exception = null)
        {
            this.Severity = severity;
            // A null message throws ArgumentNullException, so no constructed entry has a null
            // message.
            this.Message = message ?? throw new ArgumentNullException(nameof(message));
            this.Exception = exception;
        }
    }
}
