// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
namespace Aml.Engine.CAEX.Extensions
{
    /// <summary>
    /// Makes new CAEX elements for a document.
    /// </summary>
    public static class CAEXElementFactory
    {
        /// <summary>
        /// A new, detached element with the tag (named after it, with a new ID where the schema
        /// gives it one).
        /// </summary>
        public static CAEXWrapper Create(CAEXDocument document, string tagName)
        {
            var element = document.Create(tagName);
            if (element is CAEXObject caexObject && CAEXWrapperFactory.HasID(caexObject))
            {
                caexObject.Name = tagName;
                caexObject.ID = CAEXObject.NewGUID;
            }
            return element;
        }
    }

    /// <summary>
    /// Class references into referenced documents.
    /// </summary>
    public static class ClassReferenceWithAlias
    {
        /// <summary>
        /// The path prefixed by the alias (replacing an alias it has); the path alone without one.
        /// </summary>
        public static string ClassReference(string path, string alias)
        {
            var plain = CAEXPathBuilder.RemoveAlias(path);
            return string.IsNullOrEmpty(alias) ? plain : alias + CAEXPathBuilder.AliasSeparator + plain;
        }
    }

    /// <summary>
    /// Kinds of CAEX objects, by tag.
    /// </summary>
    public enum ObjectType
    {
        NominalScaledType,
    }
}
