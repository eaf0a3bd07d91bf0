// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves.
using System.Xml.Linq;
using Aml.Engine.Xml.Extensions;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// Paths, schema, document, library and base classes of CAEX objects.
    /// </summary>
    public static class CAEXExtensions
    {
        public static CAEXDocument CAEXDocument(this ICAEXWrapper caex) => CAEX.CAEXDocument.Document(caex?.Node);

        public static CAEXDocument.CAEXSchema CAEXSchema(this ICAEXWrapper caex) => CAEX.CAEXDocument.SchemaOf(caex?.Node);

        /// <summary>
        /// The CAEX path of the object in its document.
        /// </summary>
        public static string CAEXPath(this ICAEXWrapper caex) => caex?.Node == null ? null : CAEXPathBuilder.BuildPath(caex.Node, caex.CAEXSchema());

        /// <summary>
        /// The CAEX path of the object written for a document of the schema.
        /// </summary>
        public static string CAEXPath(this ICAEXWrapper caex, CAEXDocument.CAEXSchema schema) => caex?.Node == null ? null : CAEXPathBuilder.BuildPath(caex.Node, schema);

        /// <summary>
        /// The Name of the object, or null for objects without one.
        /// </summary>
        public static string Name(this ICAEXWrapper caex) => caex?.Node?.Attribute("Name")?.Value;

        /// <summary>
        /// The library or instance hierarchy that holds the object.
        /// </summary>
        public static CAEXObject Library(this ICAEXWrapper caex)
            => caex?.Node?.AncestorsAndSelf().FirstOrDefault(e => e.Parent?.Name.LocalName == "CAEXFile" && e.Attribute("Name") != null)?.CreateCAEXWrapper() as CAEXObject;

    }
}
