/*
 * Writes one plain entry and one exception through a LogManager bound to a fresh temporary folder.
 * It then checks that both land as single lines, in call order, in one Error*.txt file.
 * WriteException logs at Error level and puts the exception's type name before its message.
 */
using Aml.Editor.Logger;

namespace Aml.Editor.Logger.Tests
{
    public class LogManagerTests
    {
        [Fact]
        public void EntriesAreAppendedAtTheirLevelToTheLogInTheGivenFolder()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            try
            {
                var logger = new LogManager(folder);

                logger.WriteLog(LogLevel.Fatal, "Unhandled exception");
                logger.WriteException(new InvalidOperationException("plug-in failed"));

                // The editor configuration's "Error Log" tab lists the folder's Error*.txt files.
                Assert.Equal(logger.LogFile, Assert.Single(Directory.GetFiles(folder, "Error*.txt")));
                var lines = File.ReadAllLines(logger.LogFile);
                Assert.Equal(2, lines.Length);
                Assert.Contains("[Fatal] Unhandled exception", lines[0]);
                Assert.Contains("[Error] System.InvalidOperationException: plug-in failed", lines[1]);
            }
            finally
            {
                // The recursive delete in finally removes the log file even when an assertion
                // fails.
                Directory.Delete(folder, true);
            }
        }
    }
}
