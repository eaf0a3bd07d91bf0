// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves.
using System.Xml.Linq;
using Aml.Engine.Resources.Catalogue;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// The tag names of the CAEX class model.
    /// </summary>
    public static class CAEX_CLASSModel_TagNames
    {
        /// <summary>
        /// The tag of the library that holds the classes of a repository kind.
        /// </summary>
        public static string TagName(ClassRepositoryEnum repositoryType) => repositoryType switch
        {
            ClassRepositoryEnum.System => "SystemUnitClassLib",
            ClassRepositoryEnum.Role => "RoleClassLib",
            ClassRepositoryEnum.Interface => "InterfaceClassLib",
            ClassRepositoryEnum.Attribute => "AttributeTypeLib",
            _ => "InstanceHierarchy",
        };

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
