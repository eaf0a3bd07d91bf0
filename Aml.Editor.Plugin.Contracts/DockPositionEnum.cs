namespace Aml.Editor.Plugin.Contracts
{
    /// <summary>
    /// Where the editor docks a plug-in's view first.
    /// </summary>
    public enum DockPositionEnum
    {
        Center,
        CenterMaximized,
        File,
        Header,
        BottomDocked,
        TopDocked,
        Floating
    }
}
