using System.IO;
using Aml.Engine.AmlObjects;

namespace Aml.Editor.Plugin.Contracts
{
    /// <summary>
    /// A plug-in that shows the external data that a selected external interface refers to.
    /// </summary>
    public interface IAMLEditorExternalsPlugin
    {
        /// <summary>
        /// The ';'-separated MIME types the plug-in shows; empty for all.
        /// </summary>
        string MIMEType { get; }

        void ViewExternal(RefURIAttributeType refURIAttribute, string filePath);

        void ViewExternal(RefURIAttributeType refURIAttribute, Stream stream);
    }
}
