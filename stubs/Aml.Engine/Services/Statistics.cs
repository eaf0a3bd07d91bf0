// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using Aml.Engine.CAEX;

namespace Aml.Engine.Services
{
    /// <summary>
    /// Counts the objects and references of a CAEX file.
    /// </summary>
    public class CAEXFileStatisticService
    {
        public static CAEXFileStatisticService Register()
        {
            var service = new CAEXFileStatisticService();
            ServiceLocator.Register(service);
            return service;
        }

        public static void UnRegister() => ServiceLocator.UnRegister<CAEXFileStatisticService>();

        private static int Count(CAEXFileType file, string tag) => file?.Node.Descendants(file.XName(tag)).Count() ?? 0;

        private static int Count(CAEXFileType file, string tag, string reference)
            => file?.Node.Descendants(file.XName(tag)).Count(e => !string.IsNullOrEmpty(e.Attribute(reference)?.Value)) ?? 0;

        public int NumberOfInternalElements(CAEXFileType file) => Count(file, "InternalElement");
        public int NumberOfSystemUnitClasses(CAEXFileType file) => Count(file, "SystemUnitClass");
        public int NumberOfRoleClasses(CAEXFileType file) => Count(file, "RoleClass");
        public int NumberOfInterfaceClasses(CAEXFileType file) => Count(file, "InterfaceClass");
        public int NumberOfAttributeTypes(CAEXFileType file) => Count(file, "AttributeType");
        public int NumberOfAttributes(CAEXFileType file) => Count(file, "Attribute");
        public int NumberOfInterfaceInstances(CAEXFileType file) => Count(file, "ExternalInterface");
        public int NumberOfLinks(CAEXFileType file) => Count(file, "InternalLink");

        /// <summary>
        /// The internal elements that are made from a system unit class.
        /// </summary>
        public int NumberOfSystemUnitClassReferences(CAEXFileType file) => Count(file, "InternalElement", "RefBaseSystemUnitPath");

        /// <summary>
        /// The role requirements and supported role classes.
        /// </summary>
        public int NumberOfRoleClassReferences(CAEXFileType file) => Count(file, "RoleRequirements", "RefBaseRoleClassPath") + Count(file, "SupportedRoleClass", "RefRoleClassPath");

        public int NumberOfAttributeTypeReferences(CAEXFileType file) => Count(file, "Attribute", "RefAttributeType");
    }

    /// <summary>
    /// The registered lookup service's queries, for callers without a lookup service at hand.
    /// </summary>
    public static class QueryResult
    {
        public static ILookup<string, ICAEXReference> AllElementsWithAliasReference(CAEXDocument document, string tagName = "")
            => ServiceLocator.QueryService.AllElementsWithAliasReference(document.CAEXFile, tagName);

        public static IEnumerable<InternalLinkType> InternalLinksToElement(InternalElementType element) => ServiceLocator.QueryService.InternalLinksToElement(element);

        public static IEnumerable<InternalLinkType> InternalLinksToInterface(ExternalInterfaceType externalInterface) => ServiceLocator.QueryService.InternalLinksToInterface(externalInterface);
    }
}
