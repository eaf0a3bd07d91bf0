namespace Aml.Editor.Logger
{
    /// <summary>
    /// Writes the application log as a text file into the folder it is given. Each entry is one
    /// line with its time and level; writes from several threads are serialized.
    /// </summary>
    public class LogManager
    {
        private readonly object _lock = new();

        /// <param name="folder">An existing folder that receives the log file.</param>
        public LogManager(string folder)
        {
            // Named as the editor configuration's "Error Log" tab lists the logs: Error*.txt.
            LogFile = Path.Combine(folder, "ErrorLog.txt");
        }

        /// <summary>
        /// The full path of the log file.
        /// </summary>
        public string LogFile { get; }

        /// <summary>
        /// Appends the text as an entry of the given level.
        /// </summary>
        public void WriteLog(LogLevel level, string text)
        {
            lock (_lock)
            {
                File.AppendAllText(LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {text}{Environment.NewLine}");
            }
        }

        /// <summary>
        /// Appends the exception, with its inner exceptions and stack traces, as an Error entry.
        /// </summary>
        public void WriteException(Exception exception)
        {
            WriteLog(LogLevel.Error, exception.ToString());
        }
    }
}
