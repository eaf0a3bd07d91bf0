namespace Aml.Editor.Plugin.Contracts
{
    /// <summary>
    /// Raised by a plug-in to bring a view forward: the library view named by SynchronActivation,
    /// or, when it is empty, the plug-in's own view.
    /// </summary>
    public class ViewActivationEventArgs : EventArgs
    {
        public string SynchronActivation { get; set; }
    }
}
