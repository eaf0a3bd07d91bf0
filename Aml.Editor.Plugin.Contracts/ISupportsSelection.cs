namespace Aml.Editor.Plugin.Contracts
{
    /// <summary>
    /// A plug-in that asks the editor to select a CAEX element.
    /// </summary>
    public interface ISupportsSelection
    {
        event EventHandler<SelectionEventArgs> Selected;
    }
}
