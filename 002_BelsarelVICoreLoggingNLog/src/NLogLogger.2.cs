/*
 * Builds a process-wide NLog configuration from a JSON settings file named after the entry
 * assembly and exposes it through ILogger. The constructor loads or creates NLogLoggerConfig,
 * builds a main and an event ArchiveDaysFileTarget, optionally wraps each in an
 * ArchiveDaysAsyncTargetWrapper and adds a console target, then routes them by logger name and
 * replaces LogManager.Configuration. Log writes every entry through the logger named LogCommon
 * and, for events, also through the one named EventTarget, so an event reaches both the main
 * output and the event file. SetConfig later changes archive retention and level ranges on the
 * live configuration and saves them back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Targets.Wrappers;

namespace Belsarel.VI.Core.Logging.NLog
{
	using LogManager = global::NLog.LogManager;

	/// <summary>NLog ライブラリを使用したロガーを表します。</summary>
	public class NLogLogger : ILogger
	{
		/// <summary>値の読み取り又は書き込みが発生するロックオブジェクト。</summary>
		private static readonly object rwLock = new object();
		/// <summary>通常操作用に使用するロガー。</summary>
		private readonly global::NLog.ILogger logger;
		/// <summary>イベント用に使用する別のロガー。</summary>
		private readonly global::NLog.ILogger eventLogger;
		/// <summary>NLog ロガーの設定。</summary>
		private readonly NLogLoggerConfig nlogConfig;

		/// <summary>ログ出力先ディレクトリパス。Gets 値を取得します。</summary>
		public string OutputDirectoryPath => this.nlogConfig.OutputDirectory;

		/// <summary>
		/// ロガーの設定情報。Gets 値を取得します。
		/// </summary>
		public ILogConfig Config => this.nlogConfig;

		/// <summary>直列化・非直列化用の設定ファイルパス。</summary>
		private readonly string configFilePath = string.Empty;
		/// <summary>設定ファイルの拡張子。</summary>
		private const string configFileExt = ".NLog.json";
		/// <summary>バッファリングを使用するログ用ターゲットの NLog 内部で使用される名称。</summary>
		private const string commonTargetName = "LogCommon";
		/// <summary>イベント用の通常出力を使用するログ用ターゲットの NLog 内部で使用される名称。</summary>
		private const string eventTargetName = "EventTarget";

		/// <summary>
		/// <see cref="NLogLogger"/> の新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="configFileDirectoryPath">設定ファイルを格納するディレクトリのパス。</param>
		/// <param name="outputBaseDirectoryPath">ログ出力基点ディレクトリパスオーバーライド。</param>
		/// <param name="outputConsole">コンソールにも表示するかどうか。</param>
		/// <param name="useBuffering">バッファリングを使用するかどうかのフラグ。</param>
		public NLogLogger(
			string configFileDirectoryPath = null,
			string outputBaseDirectoryPath = null,
			bool outputConsole = true,
			bool useBuffering = true)
		{
			// 実行ファイルと同じ名前の NLog 形式 JSON ファイルを自動で読み込む
			// 暗黙的に .NLog.json 拡張子を付与した JSON ファイルのパスを生成
			if (configFileDirectoryPath != null)
			{
				// The file is named after the entry assembly, e.g. App.exe gives App.NLog.json;
				// without a directory, configFilePath stays empty and no settings file is read or
				// written.
				this.configFilePath = Path.Combine(configFileDirectoryPath, NLogLogger.getConfigFileName());

				// 出力先ディレクトリの作成(存在していなければ)
				if (! Directory.Exists(configFileDirectoryPath)) Directory.CreateDirectory(configFileDirectoryPath);
			}

			// NLog で設定 JSON ファイルがあるならそれを設定する
			this.nlogConfig = NLogLoggerConfig.LoadOrCreate(this.configFilePath, outputBaseDirectoryPath);

			// JSON ファイルがなければ作成する
			if (!string.IsNullOrEmpty(this.configFilePath) && !File.Exists(this.configFilePath))
			{
				// Only a missing file is written, so values edited in an existing file are not
				// replaced with defaults at startup.
				this.nlogConfig.Save(this.configFilePath);
			}

			#region NLog.Config.LoggingConfiguration 構成用のロガーターゲットを初期化

			#region ファイルターゲット
			// The main and event targets share every archive setting and differ only in name,
			// output file and archive pattern; the archive-day values can go in the initializer
			// because ArchiveDaysFileTarget holds them until its own InitializeTarget.
			ArchiveDaysFileTarget fileTarget = new ArchiveDaysFileTarget(eventTargetName)
			{
				// 出力先ファイルパス
				FileName = this.nlogConfig.EventLogFilePath,

				// フォーマットを指定
				Layout = this.nlogConfig.Layout,

				// アーカイブ周期
				ArchiveEvery = this.nlogConfig.ArchiveEvery,

				// 過去ファイル名の形式
				ArchiveFileName = this.nlogConfig.CompressedArchiveFilePattern,

				// 過去ファイル置き換え基準
				ArchiveNumbering = this.nlogConfig.ArchiveNumbering,

				// 過去ファイル名の日付フォーマット
				ArchiveDateFormat = this.nlogConfig.ArchiveDateFormat,

				// サイズが この上限を超えた場合 ArchiveEvery 設定に関わらず過去ファイルとしてリネームする
				ArchiveAboveSize = this.nlogConfig.ArchiveAboveSize,

				// 保持するアーカイブファイルの最大数
				MaxArchiveFiles = this.nlogConfig.MaxArchiveFiles,

				// 過去ログファイル圧縮 
				EnableArchiveFileCompression = this.nlogConfig.EnableFileCompression,

				// 保持日数を過ぎたアーカイブの削除
				MaxArchiveDays = this.nlogConfig.MaxArchiveDays,
				IsEnabledArchiveDays = this.nlogConfig.IsEnabledArchiveDays,
			};

			// This target receives every Log call; the event target above only those with isEvent
			// set.
			ArchiveDaysFileTarget commonFileTarget = new ArchiveDaysFileTarget(commonTargetName)
			{
				// 出力先ファイルパス
				FileName = this.nlogConfig.MainLogFilePath,

				// フォーマットを指定
				Layout = this.nlogConfig.Layout,

				// アーカイブ周期
				ArchiveEvery = this.nlogConfig.ArchiveEvery,

				// 過去ファイル名の形式
				ArchiveFileName = this.nlogConfig.ArchiveFilePattern,

				// 過去ファイル置き換え基準
				ArchiveNumbering = this.nlogConfig.ArchiveNumbering,

				// 過去ファイル名の日付フォーマット
				ArchiveDateFormat = this.nlogConfig.ArchiveDateFormat,

				// サイズが この上限を超えた場合 ArchiveEvery 設定に関わらず過去ファイルとしてリネームする
				ArchiveAboveSize = this.nlogConfig.ArchiveAboveSize,

				// 保持するアーカイブファイルの最大数
				MaxArchiveFiles = this.nlogConfig.MaxArchiveFiles,

				// 過去ログファイル圧縮 
				EnableArchiveFileCompression = this.nlogConfig.EnableFileCompression,

				// 保持日数を過ぎたアーカイブの削除
				MaxArchiveDays = this.nlogConfig.MaxArchiveDays,
				IsEnabledArchiveDays = this.nlogConfig.IsEnabledArchiveDays,
			};
			#endregion

			#region バッファリング
			// Both stay null without buffering; they are read only in the later useBuffering
			// branch, which pairs with this one.
			AsyncTargetWrapper commonBufferingTarget = null;
			AsyncTargetWrapper eventBufferingTarget = null;

			if (useBuffering)
			{
				// ターゲットをラップして非同期バッファ処理を行う
				commonBufferingTarget = this.WrapTargetAsyncTargetWrapper(commonFileTarget, commonTargetName);
				// Each wrapper takes the same name as the target it wraps, which is why SetConfig
				// looks under that name for either type.
				eventBufferingTarget = this.WrapTargetAsyncTargetWrapper(fileTarget, eventTargetName);
			}
			#endregion

			#region コンソールターゲット
			ConsoleTarget consoleTarget = null;

			// The console target shares the common name, and its rule below uses that name as the
			// logger pattern, so it shows what the main logger writes.
			if (outputConsole)
			{
				// ターゲットの設定
				consoleTarget = new ConsoleTarget(commonTargetName)
				{
					// フォーマットを指定
					Layout = this.nlogConfig.Layout,
				};
			}
			#endregion
			#endregion

			#region NLog.Config.LoggingConfiguration の構成用オブジェクトの初期化

			// Each AddRule sends loggers whose name matches the last argument to the given target
			// within Min..Max; a level name in the settings file that NLog does not recognize
			// makes LogLevel.FromString throw here.
			LoggingConfiguration nlogSettings = new LoggingConfiguration();

			if (useBuffering)
			{
				// 通常ログ出力のルール設定
				nlogSettings.AddRule(LogLevel.FromString(this.nlogConfig.MinLogLevel), LogLevel.FromString(this.nlogConfig.MaxLogLevel), commonBufferingTarget, commonTargetName);
				// イベント用ログ出力のルール設定
				nlogSettings.AddRule(LogLevel.FromString(this.nlogConfig.MinLogLevel), LogLevel.FromString(this.nlogConfig.MaxLogLevel), eventBufferingTarget, eventTargetName);
			}
			else
			{
				// 通常ログ出力のルール設定
				nlogSettings.AddRule(LogLevel.FromString(this.nlogConfig.MinLogLevel), LogLevel.FromString(this.nlogConfig.MaxLogLevel), commonFileTarget, commonTargetName);
				// イベント用ログ出力のルール設定
				nlogSettings.AddRule(LogLevel.FromString(this.nlogConfig.MinLogLevel), LogLevel.FromString(this.nlogConfig.MaxLogLevel), fileTarget, eventTargetName);
			}

			if (outputConsole)
			{
				// コンソール出力のルール設定
				nlogSettings.AddRule(LogLevel.FromString(this.nlogConfig.MinLogLevel), LogLevel.FromString(this.nlogConfig.MaxLogLevel), consoleTarget, commonTargetName);
			}

			#endregion

			// LogManager.GetCurrentClassLogger() でもよいが、このクラスがロガーであることを示したほうが早い
			this.logger = LogManager.GetLogger(commonTargetName);
			// These names match the rule patterns above, which is what routes each logger to its
			// own targets.
			this.eventLogger = LogManager.GetLogger(eventTargetName);

			// ロギング構成を更新する前に既存のロギングターゲットを閉じる
			if (LogManager.Configuration != null)
			{
				// LogManager.Configuration is process-wide, so a second NLogLogger disposes the
				// targets an earlier one registered under the same names, and its settings then
				// apply to every instance.
				LogManager.Configuration.FindTargetByName(commonTargetName)?.Dispose();
				LogManager.Configuration.FindTargetByName(eventTargetName)?.Dispose();
			}

			// ロギング構成を更新
			LogManager.Configuration = nlogSettings;

			// Failure to close NLog before process termination could result in data loss. Be sure to make a call to NLog.LogManager.Flush(System.Threading.ManualResetEvent) in your applications termination code.
			// NLog 19.2.6.1.3.1 Gracefully Shutting Down the Logging System https://github.com/NLog/NLog/wiki/Tutorial#19261-gracefully-shutting-down-the-logging-system
			AppDomain.CurrentDomain.ProcessExit += (s, e) => LogManager.Flush();
		}

		#region ILogger を実装するメソッド一覧

		/// <summary>ロガーの横断的目的でログ出力を試みます。</summary>
		public void Log(LogEntry entry, bool isEvent = false)
		{
			// A Severity outside the six translated values makes ToNLogLevel throw
			// NotImplementedException instead of logging; the same event object is passed to both
			// loggers.
			if (entry == null)
				throw new ArgumentNullException(nameof(entry));

			LogLevel level = NLogTranslator.ToNLogLevel(entry.Severity);
			// インスタンス生成し、出力ログレベルをつける
			LogEventInfo nlogEvent = new LogEventInfo()
			{
				Level = level,
				Message = entry.Message,
				Exception = entry.Exception,
			};

			// ログ出力
			this.logger.Log(typeof(NLogLogger), nlogEvent);

			// イベント用の出力を行う
			if (isEvent) this.eventLogger.Log(typeof(NLogLogger), nlogEvent);
		}

		/// <summary>デバッグレベルのログを発生させます。</summary>
		public void Debug(string message, Exception exception = null) => this.Log(new LogEntry(LoggingEventType.Debug, message, exception));

		/// <summary>情報レベルのログを発生させます。</summary>
		public void Information(string message, Exception exception = null, bool isEvent = false) => this.Log(new LogEntry(LoggingEventType.Information, message, exception), isEvent: isEvent);

		/// <summary>警告レベルのログを発生させます。</summary>
		public void Warning(string message, Exception exception = null) => this.Log(new LogEntry(LoggingEventType.Warning, message, exception));

		/// <summary>エラーレベルのログを発生させます。</summary>
		public void Error(string message, Exception exception = null, bool isEvent = false) => this.Log(new LogEntry(LoggingEventType.Error, message, exception), isEvent: isEvent);

		/// <summary>詳細情報レベルのログを発生させます。</summary>
		public void Trace(string message, Exception exception = null) => this.Log(new LogEntry(LoggingEventType.Trace, message, exception));

		/// <summary>最小ログ出力レベルを変更します。</summary>
		/// <param name="minLogLevel">新しい最小ログ出力レベル。</param>
		public void ChangeMinLogLevel(LoggingEventType minLogLevel)
		{
			// The new level is stored first, then SetConfig applies the whole stored config, so
			// archive settings are reapplied with their current values as well.
			this.nlogConfig.MinLogEventType = minLogLevel;
			this.SetConfig(this.nlogConfig);
		}

		/// <summary>ロガーの設定情報。Gets 値を取得します。</summary>
		public ILogConfig GetConfig => this.nlogConfig;

		/// <summary>ロガーの設定を適用し、設定ファイルが存在すれば保存します。</summary>
		/// <param name="config">適用する設定。</param>
		public void SetConfig(ILogConfig config)
		{
			// Lookups use the common name only, so only the main file target's archive settings
			// change here, while the level range below still reaches every rule.
			ArchiveDaysFileTarget fileTarget = LogManager.Configuration.FindTargetByName<ArchiveDaysFileTarget>(commonTargetName);

			// バッファリング使用時はラッパーの内側のターゲットを取得する
			if (fileTarget == null)
				fileTarget = LogManager.Configuration.FindTargetByName<ArchiveDaysAsyncTargetWrapper>(commonTargetName)?.WrappedTarget as ArchiveDaysFileTarget;

			// With neither a plain nor a wrapped ArchiveDaysFileTarget found, nothing is applied,
			// stored or saved.
			if (fileTarget == null)
				return;

			// A null MinLogEventType becomes the enum's default value; the upper bound comes from
			// the stored config, not from the argument.
			LogLevel minLevel = NLogTranslator.ToNLogLevel(config.MinLogEventType.GetValueOrDefault());
			LogLevel maxLevel = LogLevel.FromString(this.nlogConfig.MaxLogLevel);

			// rwLock is static, so changes from all instances to the shared configuration run one
			// at a time.
			lock (rwLock)
			{
				fileTarget.MaxArchiveFiles = config.MaxArchiveFiles;
				fileTarget.MaxArchiveDays = config.MaxArchiveDays;
				fileTarget.IsEnabledArchiveDays = config.IsEnabledArchiveDays;

				// Every rule, event and console ones included, gets the same range, e.g.
				// Warning..Fatal.
				foreach (LoggingRule rule in LogManager.Configuration.LoggingRules)
				{
					rule.SetLoggingLevels(minLevel, maxLevel);
				}

				// Loggers already handed out cache their level filters; this makes them reread the
				// changed rules.
				LogManager.ReconfigExistingLoggers();
			}

			// When called from ChangeMinLogLevel, config is this.nlogConfig itself, so these
			// copies leave it as it is.
			this.nlogConfig.MinLogEventType = config.MinLogEventType;
			this.nlogConfig.MaxArchiveFiles = config.MaxArchiveFiles;
			this.nlogConfig.MaxArchiveDays = config.MaxArchiveDays;
			this.nlogConfig.IsEnabledArchiveDays = config.IsEnabledArchiveDays;

			// This message is itself subject to the new range and is filtered out when the minimum
			// is above Info.
			this.logger.Info("ロガーの設定を変更しました。");

			// Saving needs a settings path and a file that still exists; the constructor created
			// it, so a file deleted since then is not recreated.
			if (string.IsNullOrEmpty(this.configFilePath))
				return;

			if (!File.Exists(this.configFilePath))
				return;

			try
			{
				// A failed write is logged as a warning and not rethrown, so the live settings
				// stay applied even when the file keeps the old values.
				this.nlogConfig.Save(this.configFilePath);
			}
			catch (Exception ex)
			{
				this.logger.Warn(ex, "ロガーの設定ファイルの保存に失敗しました。");
			}
		}

		#endregion

		/// <summary>実行ファイル名に拡張子を付与した設定ファイル名を取得します。</summary>
		private static string getConfigFileName() => Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly()?.Location) + configFileExt;

		/// <summary>指定したターゲットを非同期ターゲットラッパーでラップします。</summary>
		/// <param name="target">ラップするターゲット。</param>
		/// <param name="name">ラッパーの名前。</param>
		private ArchiveDaysAsyncTargetWrapper WrapTargetAsyncTargetWrapper(global::NLog.Targets.Target target, string name)
		{
			// The queue holds 1000 events and, with Grow, enlarges when full instead of dropping
			// or blocking, raising EventQueueGrow; events are written in batches of 100 with 1 ms
			// pauses between batches.
			ArchiveDaysAsyncTargetWrapper wrapper = new ArchiveDaysAsyncTargetWrapper(name, target)
			{
				QueueLimit = 1000,
				BatchSize = 100,
				FullBatchSizeWriteLimit = 10,
				TimeToSleepBetweenBatches = 1,
				ForceLockingQueue = true,
				OverflowAction = AsyncTargetWrapperOverflowAction.Grow,
				OptimizeBufferReuse = true,
			};
			// The handler logs a warning each time either wrapper's queue grows.
			wrapper.EventQueueGrow += this.OnEventQueueGrow;

			return wrapper;
		}

		/// <summary>非同期キューが拡張されたときに警告を出力します。</summary>
		private void OnEventQueueGrow(object sender, LogEventQueueGrowEventArgs e)
		{
			// The warning goes through the common logger and so enters the common queue itself;
			// NewQueueSize is the size after growth.
			this.Warning(string.Format("ログキューのサイズが {0} に拡張されました。", e.NewQueueSize));
		}
	}
}
