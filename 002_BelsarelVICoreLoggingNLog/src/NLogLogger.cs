/*
 * Adapts the program's Logger abstraction to NLog. The constructor loads LoggerSettings from a
 * JSON file, or uses defaults when the file is absent. It builds a rolling file target and a
 * console target that share one layout, routes every logger name within the configured level range
 * to both, and replaces NLog's process-wide configuration. Log translates each entry's severity
 * into an NLog level and forwards it. LoggerSettings derives the log and archive paths from the
 * base directory and the entry assembly's file name.
 */
using System;
using System.IO;
using System.Reflection;

using NLog;
using NLog.Config;
using NLog.Targets;

using Belsarel.VI.Core.Serialization;


namespace Belsarel.VI.Core.Logging.NLog
{
    public class NLogLogger : Logger
    {
        
        #region Constructors
        
        /// <summary>
        /// Assigning LogManager.Configuration is global, so the most recently constructed instance
        /// decides the targets and levels for every NLog logger in the process.
        /// </summary>
        public NLogLogger( string configFilePath = null, string outputBaseDirectoryPath = null ) : base()
        {
            // GetCurrentClassLogger names this logger after the enclosing class, and that name is
            // what ${logger} prints in the layout.
            this._NLogAPILogger = global::NLog.LogManager.GetCurrentClassLogger();
            
            
            
            if ( configFilePath == null )
            {
                // For an entry assembly "App.exe" the default becomes "config.v0.0.1.0.App.json",
                // a relative path resolved against the current working directory.
                configFilePath = "config.v0.0.1.0." + Path.GetFileNameWithoutExtension ( Assembly.GetEntryAssembly().Location ) + ".json";
            }
            

            
            // A missing file yields the field defaults, and a null outputBaseDirectoryPath makes
            // the log directory "./logging".
            LoggerSettings _configInternal = LoggerSettings.Load ( configFilePath, outputBaseDirectoryPath );
            
            this.OutputDirectoryPath = _configInternal.LogDirectory;
            
            
            FileTarget fileTarget = new FileTarget( "LOGGING_FILE_TARGET" )
            {
                FileName = _configInternal.LogFilePath, 
                Layout = _configInternal.LogLayout, 

                ArchiveEvery = _configInternal.ArchivePeriod, 
                ArchiveFileName = _configInternal.ArchiveFilePath, 
                ArchiveNumbering = _configInternal.ArchiveNumbering, 
                ArchiveDateFormat = _configInternal.ArchiveDateFormat, 
                ArchiveAboveSize = _configInternal.ArchiveAboveSize, 
                MaxArchiveFiles = _configInternal.MaxArchiveFiles
            };
            
            ConsoleTarget consoleTarget = new ConsoleTarget( "LOGGING_CONSOLE_TARGET" )
            {
                Layout = _configInternal.LogLayout
            };
            
            var config = new LoggingConfiguration();
            // Both rules use the same level range and the "*" pattern, so each message goes to
            // both the file and the console.
            config.AddRule ( LogLevel.FromString ( _configInternal.MinLevel ), LogLevel.FromString ( _configInternal.MaxLevel ), fileTarget, "*" );
            config.AddRule ( LogLevel.FromString ( _configInternal.MinLevel ), LogLevel.FromString ( _configInternal.MaxLevel ), consoleTarget, "*" );
            
            // Disposing the same-named targets of a previous configuration releases an earlier
            // instance's file before the swap; the null check covers the first construction.
            if ( global::NLog.LogManager.Configuration != null )
            {
                global::NLog.LogManager.Configuration.FindTargetByName ( "LOGGING_FILE_TARGET" )?.Dispose();
                global::NLog.LogManager.Configuration.FindTargetByName ( "LOGGING_CONSOLE_TARGET" )?.Dispose();
            }
            
            global::NLog.LogManager.Configuration = config;
        }
        
        #endregion
        
        #region Fields
        
        private readonly global::NLog.ILogger _NLogAPILogger;
        
        #endregion
        
        #region Properties (Overrrides)
        
        public override String OutputDirectoryPath { get; protected set; }
        
        #endregion
        
        #region Methods (Overrides)
        
        public override void Log( LogEntry entry )
        {
            if ( entry == null )
            {
                throw new ArgumentNullException ( "entry" );
            }
            
            
            // Trace is the fallback for any severity the switch does not list.
            LogLevel level = LogLevel.Trace;
            
            switch ( entry.Severity )
            {
                case LoggingEventType.Debug:
                    level = LogLevel.Debug;
                    break;
                
                case LoggingEventType.Informational:
                    level = LogLevel.Info;
                    break;
                
                case LoggingEventType.Warning:
                    level = LogLevel.Warn;
                    break;
                
                case LoggingEventType.Error:
                    level = LogLevel.Error;
                    break;
                
                case LoggingEventType.Critical:
                    level = LogLevel.Fatal;
                    break;
            }
            
            LogEventInfo logEvent = new LogEventInfo
            {
                Level = level,
                Message = entry.Message,
                Exception = entry.Exception
            };
            
            // Passing typeof(Logger) as the wrapper type lets NLog skip the wrapper frames when it
            // determines the call site.
            this._NLogAPILogger.Log ( typeof ( Logger ), logEvent );
        }
        
        #endregion
    }
}
    
    
    
    
    
    
    
    
    
    
    
    
    
    
/// <summary>
/// Properties with public setters are the ones the JSON file can override; the paths are computed
/// on every read and are never stored.
/// </summary>
internal class LoggerSettings
{
    
    #region Properties
    
    public String LogDirectory
    {
        get
        {
            // Base "out" gives "out/logging"; a null base gives "./logging".
            return Path.Combine ( this.BaseDirectory ?? "./", "logging" );
        }
    }
    
    
    public String LogFilePath
    {
        get
        {
            // Entry assembly "App.exe" gives "<LogDirectory>/App.log".
            return Path.Combine ( this.LogDirectory, Path.GetFileNameWithoutExtension ( Assembly.GetEntryAssembly().Location ) + ".log" );
        }
    }
    
    public String LogLayout
    {
        get
        {
            return this._loggingFileLayoutName;
        }
        set
        {
            this._loggingFileLayoutName = value;
        }
    }
    
    public global::NLog.Targets.FileArchivePeriod ArchivePeriod
    {
        get
        {
            return this._loggingFileArchiveEvery;
        }
        set
        {
            this._loggingFileArchiveEvery = value;
        }
    }
    
    public String ArchiveFilePath
    {
        get
        {
            // NLog replaces {#} with the archive number, which here combines the date format and a
            // sequence because of the DateAndSequence default.
            return Path.Combine ( this.LogDirectory, Path.GetFileNameWithoutExtension ( Assembly.GetEntryAssembly().Location ) + "_Archived_{#}.log" );
        }
    }
    
    public global::NLog.Targets.ArchiveNumberingMode ArchiveNumbering
    {
        get
        {
            return this._loggingFileArchiveNumbering;
        }
        set
        {
            this._loggingFileArchiveNumbering = value;
        }
    }
    
    public String ArchiveDateFormat
    {
        get
        {
            return this._loggingFileArchiveDateFormat;
        }
        set
        {
            this._loggingFileArchiveDateFormat = value;
        }
    }
    
    public Int64 ArchiveAboveSize
    {
        get
        {
            return this._loggingFileArchiveAboveSize;
        }
        set
        {
            this._loggingFileArchiveAboveSize = value;
        }
    }
    
    public Int32 MaxArchiveFiles
    {
        get
        {
            return this._loggingFileMaxArchiveFiles;
        }
        set
        {
            this._loggingFileMaxArchiveFiles = value;
        }
    }
    
    
    public String MinLevel
    {
        get
        {
            return this._targetMinLevel;
        }
        set
        {
            this._targetMinLevel = value;
        }
    }
    
    public String MaxLevel
    {
        get
        {
            return this._targetMaxLevel;
        }
        set
        {
            this._targetMaxLevel = value;
        }
    }
    
    public String BaseDirectory
    {
        get
        {
            return this._configOutputBaseDirectoryPath;
        }
        // Only Load assigns this, and it does so after deserialization.
        private set
        {
            this._configOutputBaseDirectoryPath = value;
        }
    }
    
    #endregion
    
    #region Fields
    
    private String _configOutputBaseDirectoryPath;
    
    
    /// <summary>
    /// The default layout is date, level, bracketed logger name, message and the exception's
    /// ToString with its stack trace.
    /// </summary>
    private String _loggingFileLayoutName = @"${longdate} ${level} \[${logger}\] : ${message} ${exception:format=ToString,StackTrace}";
    
    private global::NLog.Targets.FileArchivePeriod _loggingFileArchiveEvery = global::NLog.Targets.FileArchivePeriod.Day;
    private global::NLog.Targets.ArchiveNumberingMode _loggingFileArchiveNumbering = global::NLog.Targets.ArchiveNumberingMode.DateAndSequence;
    private String _loggingFileArchiveDateFormat = "yyyy.MM.dd";
    /// <summary>
    /// 104857600 bytes is 100 × 1024 × 1024, so a file that grows past 100 MiB is archived before
    /// its day ends.
    /// </summary>
    private Int64 _loggingFileArchiveAboveSize = 104857600;
    /// <summary>
    /// At most 14 archive files are retained.
    /// </summary>
    private Int32 _loggingFileMaxArchiveFiles = 14;
    
    /// <summary>
    /// These level names are parsed by LogLevel.FromString in the NLogLogger constructor.
    /// </summary>
    private String _targetMinLevel = "Debug";
    private String _targetMaxLevel = "Fatal";
    
    #endregion
    
    #region Methods
    
    public static LoggerSettings Load ( String filePath = null, String outputBaseDirectoryPath = null )
    {
		// File.Exists returns false for a null path, so calling Load with no path yields defaults.
		var result = (File.Exists(filePath)) 
			? Belsarel.VI.Core.Serialization.JsonSerializer.Deserialize<LoggerSettings>(filePath)
			: new LoggerSettings();

		// This is set after loading so the caller's argument always wins, even when it is null.
		result.BaseDirectory = outputBaseDirectoryPath;
        
        return result;
    }
    
    #endregion
}
