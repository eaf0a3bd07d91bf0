using Aml.Engine.CAEX;

namespace Aml.Editor.Plugin.Contracts
{
    /// <summary>
    /// A plug-in that works on the unpacked AML container of the open document: the editor tells
    /// it the folder of the container, the file and the selected object.
    /// </summary>
    public interface ISupportsAMLContainer
    {
        void PublishAutomationMLContainer(string containerDirectory, string amlFilePath, CAEXBasicObject selectedObject);

        /// <summary>
        /// Called after the container was saved; the parts may have changed.
        /// </summary>
        Task PublishAutomationMLContainerAsync(string containerDirectory, string amlFilePath);
    }
}
