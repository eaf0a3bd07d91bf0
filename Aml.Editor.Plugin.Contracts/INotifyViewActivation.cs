namespace Aml.Editor.Plugin.Contracts
{
    /// <summary>
    /// A plug-in that is told which editor view became active, and that asks the editor to show a
    /// view through ViewActivated.
    /// </summary>
    public interface INotifyViewActivation : IAMLEditorPlugin
    {
        event EventHandler<ViewActivationEventArgs> ViewActivated;

        /// <param name="viewName">The display name of the activated view.</param>
        void Activate(string viewName);
    }
}
