// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
// The engine members that the library service (002) calls and the engine stand-in did not yet hold.
using Aml.Engine.Xml.Extensions;

namespace Aml.Engine.CAEX
{
    public static class LibraryServiceEngineMembers
    {
        /// <summary>
        /// The AutomationML edition of the object's document as it stands in file names: "AMLEd1"
        /// for CAEX 2.15 documents, "AMLEd2" for CAEX 3.0 documents.
        /// </summary>
        public static string AutomationMLEdition(this ICAEXWrapper caex)
            => caex.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15 ? "AMLEd1" : "AMLEd2";

        /// <summary>
        /// The CAEX objects of type T below the object.
        /// </summary>
        public static IEnumerable<T> Descendants<T>(this ICAEXWrapper caex) where T : CAEXWrapper
            => caex?.Node == null ? Enumerable.Empty<T>() : caex.Node.Descendants().Select(e => e.CreateCAEXWrapper()).OfType<T>();
    }
}
