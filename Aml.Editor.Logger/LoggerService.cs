namespace Aml.Editor.Logger
{
    /// <summary>
    /// Holds the application's text logger, which the application sets once at its start.
    /// </summary>
    public static class LoggerService
    {
        private static LogManager _textLogger;

        /// <summary>
        /// The log file of the text logger; null while none is set.
        /// </summary>
        public static string LogFile => _textLogger?.LogFile;

        /// <summary>
        /// The text logger; null until SetTextLogger is called.
        /// </summary>
        public static LogManager GetTextLogger() => _textLogger;

        public static void SetTextLogger(LogManager logger)
        {
            _textLogger = logger;
        }
    }
}
