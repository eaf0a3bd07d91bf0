namespace Aml.Editor.Logger
{
    /// <summary>
    /// Severity of a log entry, written in front of the entry's text.
    /// </summary>
    public enum LogLevel
    {
        Information,
        Error,
        Critical,
        Fatal
    }
}
