/*
 * Maps the six LoggingEventType values to NLog levels and level names and back. ToNLogLevel and
 * ToNLogLevelString cover the same six cases, and ToEventType inverts ToNLogLevelString by exact
 * string comparison, so a name produced by one round-trips through the other.
 */
using System;
using Belsarel.VI.Core.Serialization;
using NLog;

namespace Belsarel.VI.Core.Logging.NLog
{
	/// <summary>ログレベルと NLog のログレベルを相互に読み替えます。</summary>
	public static class NLogTranslator
	{
		/// <summary>指定したレベルを読み替えます。</summary>
		/// <param name="level">EventType レベル</param>
		public static LogLevel ToNLogLevel(LoggingEventType level)
		{
			// Any value outside these six, such as an integer cast to the enum, throws
			// NotImplementedException.
			switch (level)
			{
				case LoggingEventType.Debug:
					return LogLevel.Debug;
				case LoggingEventType.Information:
					return LogLevel.Info;
				case LoggingEventType.Warning:
					return LogLevel.Warn;
				case LoggingEventType.Error:
					return LogLevel.Error;
				case LoggingEventType.Trace:
					return LogLevel.Trace;
				case LoggingEventType.Fatal:
					return LogLevel.Fatal;
				default:
					throw new NotImplementedException(Enum.GetName(typeof(LoggingEventType), level));
			}
		}

		/// <summary>指定したレベルを読み替えます。</summary>
		/// <param name="level">EventType レベル</param>
		public static string ToNLogLevelString(LoggingEventType level)
		{
			// Returns the names LogLevel.ToString gives, e.g. Warning gives "Warn", which
			// NLogLoggerConfig stores as MinLogLevel.
			switch (level)
			{
				case LoggingEventType.Debug:
					return LogLevel.Debug.ToString();
				case LoggingEventType.Information:
					return LogLevel.Info.ToString();
				case LoggingEventType.Warning:
					return LogLevel.Warn.ToString();
				case LoggingEventType.Error:
					return LogLevel.Error.ToString();
				case LoggingEventType.Trace:
					return LogLevel.Trace.ToString();
				case LoggingEventType.Fatal:
					return LogLevel.Fatal.ToString();
				default:
					throw new NotImplementedException(Enum.GetName(typeof(LoggingEventType), level));
			}
		}

		/// <summary>指定したレベルを読み替えます。</summary>
		/// <param name="nlogLevel">NLog レベル</param>
		public static LoggingEventType ToEventType(string nlogLevel)
		{
			// Comparison is ordinal and case-sensitive: "Warn" gives Warning, while "warn" or null
			// throws ArgumentException.
			if (nlogLevel == LogLevel.Debug.ToString())
				return LoggingEventType.Debug;
			else if (nlogLevel == LogLevel.Info.ToString())
				return LoggingEventType.Information;
			else if (nlogLevel == LogLevel.Warn.ToString())
				return LoggingEventType.Warning;
			else if (nlogLevel == LogLevel.Error.ToString())
				return LoggingEventType.Error;
			else if (nlogLevel == LogLevel.Trace.ToString())
				return LoggingEventType.Trace;
			else if (nlogLevel == LogLevel.Fatal.ToString())
				return LoggingEventType.Fatal;
			else
				throw new ArgumentException(nameof(nlogLevel));
		}
	}
}
