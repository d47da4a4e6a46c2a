/*
 * Exposes one process-wide, replaceable ILogger, starting as a Logger instance.
 */
namespace Belsarel.VI.Core.Logging
{
    public static class LogManager
    {
        static ILogger logger = new Logger();
        public static ILogger Logger { get => logger; set => logger = value; }
    }
}
