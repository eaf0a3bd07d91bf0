namespace Aml.Editor.Plugin.Contracts
{
    /// <summary>
    /// The editor's themes, handed to plug-ins through ISupportsThemes.
    /// </summary>
    public enum ApplicationTheme
    {
        None,
        IgTheme,
        MetroTheme,
        MetroDarkTheme,
        Office2010BlueTheme,
        Office2013Theme,
        RoyalTheme,
        RoyalDarkTheme
    }
}
