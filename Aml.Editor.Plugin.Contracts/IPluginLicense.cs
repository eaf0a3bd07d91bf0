namespace Aml.Editor.Plugin.Contracts
{
    /// <summary>
    /// A plug-in that runs fully only under the editor's licence. The editor sets IsLicensed; an
    /// unlicensed plug-in runs only if it has limited features.
    /// </summary>
    public interface IPluginLicense
    {
        bool HasLimitedFeatures { get; }

        bool IsLicensed { get; set; }
    }
}
