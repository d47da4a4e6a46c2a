/*
 * Tests the logging layer. It covers the console Logger with its level filter and configuration,
 * argument checks in LogEntry, and SamplingLogger's per-interval aggregates written through the
 * global LogManager.Logger. It also covers the NLog-backed logger's main and event files with its
 * JSON settings file, and OldArchiveRemover's age-based deletion. Console output is captured by
 * swapping Console.Out. Global state, namely LogManager.Logger and NLog's configuration, is
 * restored in finally blocks so one test does not leak into the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Logging.NLog;
using Xunit;

namespace Belsarel.VI.Core.Tests.Logging
{
    public class LoggingTests
    {
        /// <summary>
        /// Redirects Console.Out to a StringWriter while the action runs and restores the previous
        /// writer even if the action throws. Console.Out is process-wide, so anything else writing
        /// to the console at the same time lands in the same writer.
        /// </summary>
        static string Capture(Action action)
        {
            var writer = new StringWriter();
            var old = Console.Out;
            Console.SetOut(writer);
            try { action(); } finally { Console.SetOut(old); }
            return writer.ToString();
        }

        [Fact]
        public void ConsoleLoggerWritesEachLevelAndHonoursMinimumLevel()
        {
            // A Logger built with defaults writes every level down to Trace, as the first block
            // shows.
            var logger = new Logger();
            string all = Capture(() =>
            {
                logger.Trace("t-msg");
                logger.Debug("d-msg");
                logger.Information("i-msg", null, false);
                logger.Warning("w-msg");
                logger.Error("e-msg", new InvalidOperationException("boom"), false);
            });
            Assert.Contains("Trace t-msg", all);
            Assert.Contains("Debug d-msg", all);
            Assert.Contains("Information i-msg", all);
            Assert.Contains("Warning w-msg", all);
            // The error line carries the exception's type and message after the text.
            Assert.Contains("Error e-msg System.InvalidOperationException: boom", all);

            // With the minimum raised to Warning, Information is dropped. So is a Debug entry sent
            // through Log, while Warning still gets through.
            logger.ChangeMinLogLevel(LoggingEventType.Warning);
            string filtered = Capture(() => { logger.Information("i2"); logger.Warning("w2"); logger.Log(new LogEntry(LoggingEventType.Debug, "d2")); });
            Assert.DoesNotContain("i2", filtered);
            Assert.DoesNotContain("d2", filtered);
            Assert.Contains("w2", filtered);

            // SetConfig replaces the whole configuration, and its minimum applies at once: Error
            // now hides a Warning.
            logger.SetConfig(new LogConfig { MinLogEventType = LoggingEventType.Error, MaxArchiveDays = 3, MaxArchiveFiles = 4, IsEnabledArchiveDays = true });
            Assert.Equal(LoggingEventType.Error, logger.Config.MinLogEventType);
            Assert.Equal(3, logger.Config.MaxArchiveDays);
            Assert.Equal(4, logger.Config.MaxArchiveFiles);
            Assert.True(logger.Config.IsEnabledArchiveDays);
            Assert.DoesNotContain("w3", Capture(() => logger.Warning("w3")));
        }

        [Fact]
        public void LogEntryRejectsNullMessage()
        {
            Assert.Throws<ArgumentNullException>(() => new LogEntry(LoggingEventType.Error, null));
        }

        [Fact]
        public void SamplingLoggerLogsAverageMaxCountPerInterval()
        {
            // SamplingLogger writes through the global LogManager.Logger, so a console Logger is
            // swapped in and the old one is put back in finally.
            var old = LogManager.Logger;
            try
            {
                LogManager.Logger = new Logger();
                // With an interval of 0, the first Add already has its interval passed, so one
                // sample of 4 is logged at once as Average 4, Max 4 and Count 1.
                var sampling = new SamplingLogger("tag", 0, SamplingLogger.Function.Average | SamplingLogger.Function.Max | SamplingLogger.Function.Count);
                string first = Capture(() => sampling.Add(4));
                Assert.Contains("tag Average:4 Max:4 Count:1", first);

                var slow = new SamplingLogger("slow", 3600, SamplingLogger.Function.Average | SamplingLogger.Function.Min);
                // Nothing is logged before the interval has passed since construction.
                Assert.Equal("", Capture(() => { slow.Add(1); slow.Add(3); }));
            }
            finally { LogManager.Logger = old; }
        }

        [Fact]
        public void NLogLoggerWritesMainAndEventFilesAndKeepsSettings()
        {
            string dir = Path.Combine(Path.GetTempPath(), "nlog-" + Guid.NewGuid().ToString("N"));
            try
            {
                // Both directories are set to dir. The assertions show that log files land in
                // dir/logs and the settings file in dir itself.
                var logger = new NLogLogger(dir, dir, outputConsole: false, useBuffering: false);
                logger.Information("main-line", null, false);
                // The final true marks an event: the line is expected in both the main file and
                // the .event file, while unmarked lines go only to the main file.
                logger.Error("event-line", null, true);
                logger.Debug("below-minimum");
                // Flush forces pending writes out before the files are read.
                global::NLog.LogManager.Flush();

                // Log and settings file names come from the entry assembly's file name without its
                // extension.
                string exe = Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location);
                string main = File.ReadAllText(Path.Combine(dir, "logs", exe));
                string events = File.ReadAllText(Path.Combine(dir, "logs", exe + ".event"));
                Assert.Contains("main-line", main);
                Assert.Contains("event-line", main);
                Assert.DoesNotContain("below-minimum", main);
                Assert.Contains("event-line", events);
                Assert.DoesNotContain("main-line", events);
                // The callsite is the caller, not the logger's own method.
                Assert.Contains(nameof(NLogLoggerWritesMainAndEventFilesAndKeepsSettings), main);

                string settings = Path.Combine(dir, exe + ".NLog.json");
                Assert.True(File.Exists(settings));

                // Lowering the minimum to Debug must take effect on the running logger, not only
                // in the settings file.
                logger.SetConfig(new LogConfig { MinLogEventType = LoggingEventType.Debug, MaxArchiveDays = 5, MaxArchiveFiles = 7, IsEnabledArchiveDays = true });
                logger.Debug("now-visible");
                global::NLog.LogManager.Flush();
                Assert.Contains("now-visible", File.ReadAllText(Path.Combine(dir, "logs", exe)));

                // A second logger on the same directory reads the settings file that SetConfig
                // wrote, which is how these values come back.
                var reloaded = new NLogLogger(dir, dir, outputConsole: false, useBuffering: true);
                Assert.Equal(LoggingEventType.Debug, reloaded.Config.MinLogEventType);
                Assert.Equal(5, reloaded.Config.MaxArchiveDays);
                Assert.Equal(7, reloaded.Config.MaxArchiveFiles);
                Assert.True(reloaded.Config.IsEnabledArchiveDays);

                reloaded.ChangeMinLogLevel(LoggingEventType.Error);
                // ChangeMinLogLevel also stores the new level in the JSON settings under
                // "minLogLevel".
                Assert.Contains("\"minLogLevel\": \"Error\"", File.ReadAllText(settings));
            }
            finally
            {
                // Clearing NLog's global configuration closes its file targets, so the directory
                // can be deleted; the delete is best effort.
                global::NLog.LogManager.Configuration = null;
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        [Fact]
        public void NLogLoggerBuiltAsThePluginsBuildItRemovesArchivesPerSettingsFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "nlog-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The configuration directory is a subdirectory named log.txt, kept apart from the
                // logs folder under dir.
                string configDir = Path.Combine(dir, "log.txt"), logs = Path.Combine(dir, "logs");
                string exe = Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location);
                // The first logger writes the settings file, which is then edited as a user would.
                new NLogLogger(configDir, dir, true, true);
                string settings = Path.Combine(configDir, exe + ".NLog.json");
                // Each Replace matches the exact text the first logger wrote, default values
                // included. If that formatting changes, the edits silently miss and the assertion
                // below fails.
                File.WriteAllText(settings, File.ReadAllText(settings)
                    .Replace("\"isEnabledArchiveDays\": false", "\"isEnabledArchiveDays\": true")
                    .Replace("\"maxArchiveDays\": 14", "\"maxArchiveDays\": 3"));
                Directory.CreateDirectory(logs);
                // Archives are aged 20, 10, 5 and 1 days. With maxArchiveDays at 3, only the 1-day
                // archive is young enough to stay.
                foreach (int days in new[] { 20, 10, 5, 1 })
                {
                    string zip = Path.Combine(logs, $"a{days}.zip");
                    File.WriteAllText(zip, "x");
                    File.SetLastWriteTime(zip, DateTime.Now.AddDays(-days));
                }

                // Building the second logger reads the edited settings, and the old archives are
                // expected to be gone right after.
                new NLogLogger(configDir, dir, true, true);

                Assert.Equal(new[] { "a1.zip" }, Directory.GetFiles(logs, "*.zip").Select(Path.GetFileName));
            }
            finally
            {
                global::NLog.LogManager.Configuration = null;
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        [Fact]
        public void OldArchiveRemoverDeletesOnlyArchivesOlderThanMaxDays()
        {
            string dir = Path.Combine(Path.GetTempPath(), "arch-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string old = Path.Combine(dir, "old.zip"), young = Path.Combine(dir, "young.zip"), oldLog = Path.Combine(dir, "old.log");
                foreach (var f in new[] { old, young, oldLog }) File.WriteAllText(f, "x");
                File.SetLastWriteTime(old, DateTime.Now.AddDays(-10));
                File.SetLastWriteTime(oldLog, DateTime.Now.AddDays(-10));
                File.SetLastWriteTime(young, DateTime.Now.AddDays(-2));

                // MaxArchiveDays is set in the initializer, before archiving is enabled. By the
                // time the remover is disposed, old.zip (10 days, over 5) must be gone and
                // young.zip (2 days) kept. old.log is just as old but kept too, so only archives
                // are removed.
                using (var remover = new OldArchiveRemover(dir) { MaxArchiveDays = 5 })
                {
                    remover.IsEnabledArchiveDays = true;
                }
                Assert.False(File.Exists(old));
                Assert.True(File.Exists(young));
                Assert.True(File.Exists(oldLog));
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
