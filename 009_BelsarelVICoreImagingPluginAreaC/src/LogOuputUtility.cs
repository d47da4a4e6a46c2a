using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Imaging.Plugin.AreaCamera.OmronSentech.Test.Host
{
    /// <summary>
    /// ログ出力有極制御クラス
    /// </summary>
    public class LogOuputUtility
    {
        /// <summary>
        /// 出力間隔
        /// </summary>
        private readonly TimeSpan Interval;
        /// <summary>
        /// 最終出力時刻
        /// </summary>
        private DateTime LastLogTime = DateTime.MinValue;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="interval">出力間隔</param>
        public LogOuputUtility(TimeSpan interval)
        {
            // A zero or negative interval makes every call log.
            Interval = interval;
        }

        /// <summary>
        /// 一定間隔でログを出力する
        /// </summary>
        /// <param name="log">出力するログ</param>
        public void OutputLogInterval(string log)
        {
            // With LastLogTime starting at DateTime.MinValue, the first call always logs; after
            // that, at most one message per Interval, and skipped messages are dropped, not
            // queued.
            if (DateTime.Now - LastLogTime >= Interval)
            {
                LogManager.Logger.Information(log, null, false);
                LastLogTime = DateTime.Now;
            }
        }
    }
}
