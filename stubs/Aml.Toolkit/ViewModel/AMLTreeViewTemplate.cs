// Stand-in for the toolkit library (Aml.Toolkit), which no registry here serves: working replacement of its tree templates.
using System.Collections.Generic;

namespace Aml.Toolkit.ViewModel
{
    /// <summary>
    /// The CAEX tags that the trees of each kind of library show.
    /// </summary>
    public static class AMLTreeViewTemplate
    {
        private static readonly string[] Instances =
        {
            "InternalElement", "ExternalInterface", "RoleRequirements", "SupportedRoleClass", "MappingObject",
            "AttributeNameMapping", "InterfaceNameMapping", "InterfaceIDMapping", "InternalLink",
        };

        public static HashSet<string> AttributeTypeLibTree => new() { "AttributeTypeLib", "AttributeType", "Attribute" };

        public static HashSet<string> CompleteInstanceHierarchyTree => new(Instances) { "InstanceHierarchy" };

        public static HashSet<string> CompleteSystemUnitClassLibTree => new(Instances) { "SystemUnitClassLib", "SystemUnitClass" };

        public static HashSet<string> ExtendedRoleClassLibTree => new() { "RoleClassLib", "RoleClass", "ExternalInterface" };

        public static HashSet<string> InterfaceClassLibTree => new() { "InterfaceClassLib", "InterfaceClass", "ExternalInterface" };
    }
}
