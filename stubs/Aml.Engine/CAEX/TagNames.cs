// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// The tag names of the CAEX class model.
    /// </summary>
    public static class CAEX_CLASSModel_TagNames
    {
        /// <summary>
        /// The tag of the elements that the wrapper type wraps (such as "RoleClassLib").
        /// </summary>
        public static string TagName(Type wrapperType) => CAEXWrapperFactory.TagName(wrapperType);

        /// <summary>
        /// The name without the tag at its end (such as "Lib" or "RoleClassLib").
        /// </summary>
        public static string TrimEnd(string name, string tagName)
            => !string.IsNullOrEmpty(tagName) && name?.EndsWith(tagName, StringComparison.Ordinal) == true ? name.Substring(0, name.Length - tagName.Length) : name;
    }

    /// <summary>
    /// The wrapper constructors of the CAEX tags.
    /// </summary>
    public sealed class CAEXTypeDictionary
    {
        public static CAEXTypeDictionary Instance { get; } = new();

        /// <summary>
        /// The constructor of the wrapper of elements with the tag; false for tags of no CAEX object.
        /// </summary>
        public bool TryGetCreator(string tagName, out Func<XElement, CAEXWrapper> creator)
        {
            creator = CAEXWrapperFactory.IsCAEXTag(tagName) ? CAEXWrapperFactory.Wrap : null;
            return creator != null;
        }
    }
}
