using System.Threading.Tasks;
using Aml.Editor.Logger;
using NuGet.Common;

namespace Aml.Editor.PlugInManager.Loader
{
    /// <summary>
    /// Writes the messages of the NuGet calls, from Information up, into the editor's log.
    /// </summary>
    public class NugetLogger : LoggerBase
    {
        public NugetLogger() : base(NuGet.Common.LogLevel.Information)
        {
        }

        public override void Log(ILogMessage message)
        {
            if (!DisplayMessage(message.Level)) return;
            LoggerService.GetTextLogger()?.WriteLog(
                message.Level == NuGet.Common.LogLevel.Error ? Logger.LogLevel.Error : Logger.LogLevel.Information,
                $"NuGet: {message.Message}");
        }

        public override Task LogAsync(ILogMessage message)
        {
            Log(message);
            return Task.CompletedTask;
        }
    }
}
