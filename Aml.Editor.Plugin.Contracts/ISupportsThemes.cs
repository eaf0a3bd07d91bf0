namespace Aml.Editor.Plugin.Contracts
{
    /// <summary>
    /// A plug-in that follows the editor's theme.
    /// </summary>
    public interface ISupportsThemes
    {
        void OnThemeChanged(ApplicationTheme theme);
    }
}
