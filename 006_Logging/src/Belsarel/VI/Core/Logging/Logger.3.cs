using System;
#if NETSTANDARD
using System.Diagnostics;
#endif

namespace Belsarel.VI.Core.Logging
{
    public class Logger : ILogger
    {
        public virtual string OutputDirectoryPath { get; protected set; } = "";
        public ILogConfig Config { get; } = new LogConfig();

        public virtual void Log(LogEntry entry, bool isEvent = false)
        {
            if (Config.MinLogEventType != null)
                if (Config.MinLogEventType > entry.Severity)
                    return;
#if NETSTANDARD
            Console.WriteLine(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ffff") + " " + entry.Severity .ToString() + " " + entry.Message + " "+ entry.Exception?.ToString());
#endif
        }

        public virtual void Debug(string message, Exception exception = null)
        {
            if (Config.MinLogEventType != null)
                if (Config.MinLogEventType > LoggingEventType.Debug)
                    return;
            Log(new LogEntry(LoggingEventType.Debug, message, exception));
        }

        public virtual void Information(string message, Exception exception = null, bool isEvent = false)
        {
            if (Config.MinLogEventType != null)
                if (Config.MinLogEventType > LoggingEventType.Information)
                    return;
            Log(new LogEntry(LoggingEventType.Information, message, exception));
        }

        public virtual void Warning(string message, Exception exception = null)
        {
            if (Config.MinLogEventType != null)
                if (Config.MinLogEventType > LoggingEventType.Warning)
                    return;
            Log(new LogEntry(LoggingEventType.Warning, message, exception));
        }

        public virtual void Error(string message, Exception exception = null, bool isEvent = false)
        {
            if (Config.MinLogEventType != null)
                if (Config.MinLogEventType > LoggingEventType.Error)
                    return;
            Log(new LogEntry(LoggingEventType.Error, message, exception));
        }

        public virtual void Trace(string message, Exception exception = null)
        {
            if (Config.MinLogEventType != null)
                if (Config.MinLogEventType > LoggingEventType.Trace)
                    return;
            Log(new LogEntry(LoggingEventType.Trace, message, exception));
        }

        public virtual void ChangeMinLogLevel(LoggingEventType minLogLevel) => Config.MinLogEventType = minLogLevel;
        public virtual void SetConfig(ILogConfig config)
        {
            Config.MinLogEventType = config.MinLogEventType;
            Config.MaxArchiveFiles = config.MaxArchiveFiles;
            Config.MaxArchiveDays = config.MaxArchiveDays;
            Config.IsEnabledArchiveDays = config.IsEnabledArchiveDays;
        }
    }
}
