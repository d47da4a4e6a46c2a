/*
 * Holds the settings NLogLogger uses to build its file targets, with defaults for a new instance
 * and a JSON round trip through LoadOrCreate and Save. Properties marked [DataMember] map to the
 * file's keys, while the path properties are computed on each read from OutputBaseDirectory, set
 * after loading, and from the entry assembly's file name. MinLogEventType reads and writes the
 * stored MinLogLevel string through NLogTranslator.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using NLog;
using NLog.Targets;
using Belsarel.VI.Core.Serialization;

namespace Belsarel.VI.Core.Logging.NLog
{
	/// <summary>NLog クラスの設定可能値を保持するクラスを表します。構造実装クラスです。</summary>
	[DataContract]
	internal class NLogLoggerConfig : ILogConfig
	{
		/// <summary>
		/// アーカイブ判定の既定ファイルバイトサイズ (100MB)。
		/// </summary>
		private const int DefaultArchiveAboveSize = 104857600;

		/// <summary>Gets ファイル書き込み用ルートディレクトリパスを取得します。</summary>
		public string OutputDirectory => Path.Combine(this.OutputBaseDirectory ?? @"./", "logs");

		/// <summary>ファイル書き込み基底パス</summary>
		public string MainLogFilePath => Path.Combine(this.OutputDirectory, $"{Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location)}");

		/// <summary>詳細ログ書き込みパス</summary>
		public string EventLogFilePath => Path.Combine(this.OutputDirectory, $"{Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location)}.event");

		/// <summary>フォーマット</summary>
		[DataMember(Name = "layout")]
		public string Layout { get; set; } = "${longdate} ${level} ${aspnet-traceidentifier} ${machinename} ${environment:AspNetCoreEnvironment} ${callsite} => ${message} ${exception:format=tostring} ${all-event-properties:format=[key]\\:[value]}";

		/// <summary>アーカイブタイミング設定 https://github.com/NLog/NLog/wiki/File-target_ArchiveEvery-attribute</summary>
		[DataMember(Name = "archiveEvery")]
		public FileArchivePeriod ArchiveEvery { get; set; } = FileArchivePeriod.Day;

		/// <summary>アーカイブ名 https://github.com/NLog/NLog/wiki/File-target_ArchiveFileName-attribute</summary>
		public string ArchiveFilePattern
		{
			// The extension follows EnableFileCompression, e.g. with entry assembly App.exe and no
			// base directory this is App.zip in ./logs, or App.log there when compression is off;
			// it is the main target's archive name.
			get
			{
				string extension = ".log";
				if (this.EnableFileCompression) extension = ".zip";

				return Path.Combine(this.OutputDirectory, $"{Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location)}{extension}");
			}
		}

		/// <summary>詳細アーカイブ名 https://github.com/NLog/NLog/wiki/File-target_ArchiveFileName-attribute</summary>
		public string CompressedArchiveFilePattern
		{
			// Used as the event target's archive name, so its archives stay apart from the main
			// log's archives in the same directory.
			get
			{
				string extension = ".event.log";
				if (this.EnableFileCompression) extension = ".event.zip";

				// The extension carries the ".event" part, so archives are named "<exe>.event.zip"
				// after the event log file "<exe>.event".
				return Path.Combine(this.OutputDirectory, $"{Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location)}{extension}");
			}
		}

		/// <summary>アーカイブ命名規則 https://github.com/NLog/NLog/wiki/File-target_ArchiveNumbering-attribute</summary>
		[DataMember(Name = "archiveNumbering")]
		public ArchiveNumberingMode ArchiveNumbering { get; set; } = ArchiveNumberingMode.DateAndSequence;

		/// <summary>アーカイブ経過ログ日付形式 https://github.com/NLog/NLog/wiki/File-target_ArchiveDateFormat-attribute</summary>
		[DataMember(Name = "archiveDateFormat")]
		public string ArchiveDateFormat { get; set; } = "yyyyMMddHHmmss";

		/// <summary>アーカイブ経過ログ最大集積サイズ https://github.com/NLog/NLog/wiki/File-target_ArchiveAboveSize-attribute</summary>
		[DataMember(Name = "archiveAboveSize")]
		public long ArchiveAboveSize { get; set; } = DefaultArchiveAboveSize;

		/// <summary>アーカイブファイルの最大保持数 https://github.com/NLog/NLog/wiki/File-target_MaxArchiveFiles-attribute</summary>
		[DataMember(Name = "maxArchiveFiles")]
		public int MaxArchiveFiles { get; set; } = 100;

		/// <summary>ログの保持日数</summary>
		[DataMember(Name = "maxArchiveDays")]
		public int MaxArchiveDays { get; set; } = 14;

		/// <summary>保持日数超過で削除</summary>
		[DataMember(Name = "isEnabledArchiveDays")]
		public bool IsEnabledArchiveDays { get; set; }

		/// <summary>最小ログ出力レベル</summary>
		public LoggingEventType? MinLogEventType
		{
			// The stored string is compared exactly, so a value such as "info" in the file makes
			// this getter throw ArgumentException; setting null stores the name for the enum's
			// default value.
			get => NLogTranslator.ToEventType(this.MinLogLevel);
			set => this.MinLogLevel = NLogTranslator.ToNLogLevelString(value.GetValueOrDefault());
		}

		/// <summary>最小ログ出力レベル</summary>
		[DataMember(Name = "minLogLevel")]
		public string MinLogLevel { get; set; } = LogLevel.Info.ToString();

		/// <summary>最大ログ出力レベル</summary>
		[DataMember(Name = "maxLogLevel")]
		public string MaxLogLevel { get; set; } = LogLevel.Fatal.ToString();

		/// <summary>アーカイブ圧縮の有効 https://github.com/NLog/NLog/wiki/File-target_EnableArchiveFileCompression-attribute</summary>
		[DataMember(Name = "enableFileCompression")]
		public bool EnableFileCompression { get; set; } = true;

		/// <summary>ログ出力先の基点ディレクトリパス</summary>
		[IgnoreDataMember]
		public string OutputBaseDirectory { get; private set; } = null;

		/// <summary>設定ファイルが存在すればその値を読み込み、存在しなければ既定値でこのクラスのインスタンスを生成します。</summary>
		/// <param name="configFilePath">JSON ファイルパス</param>
		/// <param name="outputBaseDirectoryPath">ログ書き込みファイル出力先ルートディレクトリパス</param>
		public static NLogLoggerConfig LoadOrCreate(string configFilePath = null, string outputBaseDirectoryPath = null)
		{
			// A null or missing path falls through to defaults, so a first run starts from the
			// property initializers.
			NLogLoggerConfig settings;

			// ファイルが存在するならば
			if (configFilePath != null && File.Exists(configFilePath))
			{
				// 構成ファイルから値を非直列化する
				settings = JsonSerializer.Deserialize<NLogLoggerConfig>(configFilePath);

				// 旧形式の Layout 文字列を修正
				settings.Layout = settings.Layout?.Replace("${date}", string.Empty);
				// A null layout from the file is left null.
				if (settings.Layout?.Contains("fromlog") == false)
				{
					// Example: "${date} ${level} | ${event-properties:x}" becomes " ${level}
					// [${event-properties:x}"; a layout containing "fromlog" keeps its "| " form.
					settings.Layout = settings.Layout?.Replace("| ${event-properties:", "[${event-properties:");
				}
			}
			// file not exists
			else
			{
				// 既定値で生成する
				settings = new NLogLoggerConfig();
			}

			// 出力基点ディレクトリは直列化対象外のため後から設定する
			settings.OutputBaseDirectory = outputBaseDirectoryPath;

			// OutputBaseDirectory is set on both paths and has a private setter, so
			// OutputDirectory and every derived path follow the caller's argument, not the file.
			return settings;
		}

		/// <summary>NLogLoggerConfig 構造型インスタンス値 を 引数 .json ファイルパスへ保存します。</summary>
		/// <param name="outputFilePath">保存する .json ファイルパス</param>
		public void Save(string outputFilePath)
		{
			// Null throws here; NLogLogger calls this only with a non-empty path.
			if (outputFilePath == null)
				throw new ArgumentNullException(nameof(outputFilePath));

			// 目的のファイルパス名を指定して JSON に直列化する
			JsonSerializer.Serialize(this, outputFilePath);
		}

		/// <summary>非直列化の前に既定値を設定します。</summary>
		/// <param name="context">ストリーミングコンテキスト</param>
		[OnDeserializing]
		private void JsonConfig_OnDeserializing(StreamingContext context)
		{
			// フォーマットを指定
			this.Layout = "${longdate} ${level} ${callsite} ${all-event-properties:format=[key]\\:[value]} => ${message} ${exception:format=tostring}";

			// アーカイブ周期
			this.ArchiveEvery = FileArchivePeriod.Day;

			// 過去ログファイルの命名法則
			this.ArchiveNumbering = ArchiveNumberingMode.DateAndSequence;

			// 過去ファイル名の日付フォーマット
			this.ArchiveDateFormat = "yyyyMMddHHmmss";

			// アーカイブ判定サイズ
			this.ArchiveAboveSize = 1048576 * 100;

			// アーカイブファイルの最大保持数
			this.MaxArchiveFiles = 100;

			// 保持日数はデフォルト無効
			this.MaxArchiveDays = 14;
			// Apart from Layout, which here leaves out the trace identifier, machine name and
			// environment parts, these values match the property initializers, so when this hook
			// runs a loaded instance starts from the same values as a new one.
			this.IsEnabledArchiveDays = false;

			// Level names are stored in the form LogLevel.ToString gives, which is what
			// NLogTranslator.ToEventType and LogLevel.FromString read back.
			this.MinLogLevel = LogLevel.Info.ToString();
			this.MaxLogLevel = LogLevel.Fatal.ToString();

			// 過去ログファイル圧縮
			this.EnableFileCompression = true;
		}
	}
}
