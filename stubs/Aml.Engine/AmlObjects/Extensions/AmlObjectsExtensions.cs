// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using Aml.Engine.CAEX;

namespace Aml.Engine.AmlObjects.Extensions
{
    /// <summary>
    /// AutomationML views of CAEX objects.
    /// </summary>
    public static class AmlObjectsExtensions
    {
        /// <summary>
        /// The AutomationML version of the document ("2.10", "2.0" ...), or null.
        /// </summary>
        public static string AutomationMLVersion(this CAEXDocument document) => document == null ? null : new AMLFile(document.CAEXFile.Node).AutomationMLVersion;

        /// <summary>
        /// The AutomationML content of the file.
        /// </summary>
        public static AMLFile AMLFile(this CAEXFileType caexFile) => new(caexFile.Node);

        public static string AutomationMLVersion(this CAEXFileType caexFile) => new AMLFile(caexFile.Node).AutomationMLVersion;

        public static bool IsAMLGroup(this InternalElementType element) => element != null && new AMLGroup(element.Node).IsGroup;

        public static AMLFacet AMLFacet(this InternalElementType element) => new(element.Node);

        /// <summary>
        /// The frame attribute of the object, or null.
        /// </summary>
        public static AttributeType FrameAttribute(this IObjectWithAttributes caexObject) => caexObject?.Attribute.FirstOrDefault(FrameAttributeType.IsFrameAttribute);
    }
}
