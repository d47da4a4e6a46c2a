/*
 * Deletes .zip files in one directory once their last write time is older than MaxArchiveDays, but
 * only while IsEnabledArchiveDays is true. Switching it on runs a cleanup at once and starts a
 * timer that repeats it every 24 hours; switching it off stops and releases the timer.
 * MaxArchiveDays is read on every pass, so a change applies from the next pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;

namespace Belsarel.VI.Core.Logging.NLog
{
    public class OldArchiveRemover : IDisposable
    {
        private System.Timers.Timer _timer;
        private readonly string _directoryPath;
        private bool _isEnabledArchiveDays;
        private bool _disposedValue = false;
        private int _maxArchiveDays = 14;

        public int MaxArchiveDays
        {
            get => _maxArchiveDays;
            set => _maxArchiveDays = value;
        }
        /// <summary>
        /// 古いアーカイブファイルの定期削除を有効にするか
        /// </summary>
        public bool IsEnabledArchiveDays
        {
            get => _isEnabledArchiveDays;
            // SetEnabled runs on every assignment, so setting true again triggers another
            // immediate cleanup without adding a second timer.
            set { _isEnabledArchiveDays = value; SetEnabled(value); }
        }

        public OldArchiveRemover(string directoryPath)
        {
            _directoryPath = directoryPath;
        }

        private void SetEnabled(bool enabled)
        {
            if (enabled)
            {
                RemoveOldArchiveFiles();

                if (_timer == null)
                {
                    // 24時間に1回、古いファイルを削除
                    _timer = new System.Timers.Timer(24 * 60 * 60 * 1000);
                    _timer.Elapsed += _timer_Elapsed;
                    _timer.Start();
                }
            }
            else
            {
                if (_timer != null)
                {
                    _timer.Stop();
                    _timer.Elapsed -= _timer_Elapsed;
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            RemoveOldArchiveFiles();
        }

        private void RemoveOldArchiveFiles()
        {
            try
            {
                // Each pass checks the flag, so a pass that runs while the feature is off returns
                // without deleting anything.
                if (!IsEnabledArchiveDays) { return; }

                IEnumerable<string> files = Directory.EnumerateFiles(_directoryPath, "*.zip");
                // For example, with MaxArchiveDays 14 at 10:00, files last written before 10:00
                // fourteen days earlier are deleted.
                DateTime checkPoint = DateTime.Now.AddDays(-MaxArchiveDays);

                foreach (string filePath in files)
                {
                    // Only the top directory is searched, not subdirectories.
                    if (File.GetLastWriteTime(filePath) < checkPoint)
                    {
                        File.Delete(filePath);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing directory or a locked file, ends this pass
                // early, so the remaining files wait for the next pass.
                LogManager.Logger.Error("ファイル削除に失敗", ex, false);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag turns a second Dispose call into a no-op.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    if (_timer != null)
                    {
                        _timer.Stop();
                        _timer.Elapsed -= _timer_Elapsed;
                        _timer.Dispose();
                        _timer = null;
                    }
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
