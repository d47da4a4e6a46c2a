namespace Belsarel.VI.Core.Logging
{
    /// <summary>
    /// Holds the shared logger; starts as a console Logger and can be replaced.
    /// </summary>
    public static class LogManager
    {
        // properties
        public static ILogger Logger { get; set; } = new Logger();

    } // class LogManager

} // namespace Belsarel.VI.Core.Logging
