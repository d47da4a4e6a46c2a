/*
 * Holds logging settings: an optional minimum severity, archive limits defaulting to 14, and a
 * day-archive switch.
 */
namespace Belsarel.VI.Core.Logging
{
    public class LogConfig : ILogConfig
    {
        public LoggingEventType? MinLogEventType { get; set; }
        public int MaxArchiveFiles { get; set; } = 14;
        public int MaxArchiveDays { get; set; } = 14;
        public bool IsEnabledArchiveDays { get; set; } = false;
    }
}
