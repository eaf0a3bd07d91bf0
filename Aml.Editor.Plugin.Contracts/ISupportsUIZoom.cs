namespace Aml.Editor.Plugin.Contracts
{
    /// <summary>
    /// A plug-in that follows the editor's zoom factor (1.0 is 100 %).
    /// </summary>
    public interface ISupportsUIZoom
    {
        void OnUIZoomChanged(double zoomFactor);
    }
}
