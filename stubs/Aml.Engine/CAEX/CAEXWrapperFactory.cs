// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// Makes the wrapper for a CAEX element from its tag (and, for class elements, its place).
    /// An element keeps its wrapper, so the same element always gives the same wrapper object.
    /// </summary>
    internal static class CAEXWrapperFactory
    {
        private static readonly Dictionary<string, Func<XElement, CAEXWrapper>> Constructors = new()
        {
            ["CAEXFile"] = e => new CAEXFileType(e),
            ["ExternalReference"] = e => new ExternalReferenceType(e),
            ["SourceDocumentInformation"] = e => new SourceDocumentInformationType(e),
            ["SourceObjectInformation"] = e => new SourceObjectInformationType(e),
            ["Revision"] = e => new RevisionType(e),
            ["InstanceHierarchy"] = e => new InstanceHierarchyType(e),
            ["InterfaceClassLib"] = e => new InterfaceClassLibType(e),
            ["RoleClassLib"] = e => new RoleClassLibType(e),
            ["SystemUnitClassLib"] = e => new SystemUnitClassLibType(e),
            ["AttributeTypeLib"] = e => new AttributeTypeLibType(e),
            ["InterfaceClass"] = e => new InterfaceFamilyType(e),
            ["RoleClass"] = e => new RoleFamilyType(e),
            ["SystemUnitClass"] = e => new SystemUnitFamilyType(e),
            ["AttributeType"] = e => new AttributeFamilyType(e),
            ["InternalElement"] = e => new InternalElementType(e),
            ["ExternalInterface"] = e => new ExternalInterfaceType(e),
            ["Attribute"] = e => new AttributeType(e),
            ["InternalLink"] = e => new InternalLinkType(e),
            ["SupportedRoleClass"] = e => new SupportedRoleClassType(e),
            ["RoleRequirements"] = e => new RoleRequirementsType(e),
            ["MappingObject"] = e => new MappingType(e),
            ["AttributeNameMapping"] = e => new AttributeNameMappingType(e),
            ["InterfaceNameMapping"] = e => new InterfaceNameMappingType(e),
            ["InterfaceIDMapping"] = e => new InterfaceIDMappingType(e),
            ["RefSemantic"] = e => new RefSemanticType(e),
            ["Constraint"] = e => new AttributeValueRequirementType(e),
            ["OrdinalScaledType"] = e => new OrdinalScaledTypeType(e),
            ["NominalScaledType"] = e => new NominalScaledTypeType(e),
            ["UnknownType"] = e => new UnknownTypeType(e),
        };

        private static readonly Dictionary<Type, string> Tags = new()
        {
            [typeof(CAEXFileType)] = "CAEXFile",
            [typeof(ExternalReferenceType)] = "ExternalReference",
            [typeof(SourceDocumentInformationType)] = "SourceDocumentInformation",
            [typeof(SourceObjectInformationType)] = "SourceObjectInformation",
            [typeof(RevisionType)] = "Revision",
            [typeof(InstanceHierarchyType)] = "InstanceHierarchy",
            [typeof(InterfaceClassLibType)] = "InterfaceClassLib",
            [typeof(RoleClassLibType)] = "RoleClassLib",
            [typeof(SystemUnitClassLibType)] = "SystemUnitClassLib",
            [typeof(AttributeTypeLibType)] = "AttributeTypeLib",
            [typeof(InterfaceClassType)] = "InterfaceClass",
            [typeof(InterfaceFamilyType)] = "InterfaceClass",
            [typeof(RoleClassType)] = "RoleClass",
            [typeof(RoleFamilyType)] = "RoleClass",
            [typeof(SystemUnitClassType)] = "SystemUnitClass",
            [typeof(SystemUnitFamilyType)] = "SystemUnitClass",
            [typeof(AttributeTypeType)] = "AttributeType",
            [typeof(AttributeFamilyType)] = "AttributeType",
            [typeof(InternalElementType)] = "InternalElement",
            [typeof(ExternalInterfaceType)] = "ExternalInterface",
            [typeof(AttributeType)] = "Attribute",
            [typeof(InternalLinkType)] = "InternalLink",
            [typeof(SupportedRoleClassType)] = "SupportedRoleClass",
            [typeof(RoleRequirementsType)] = "RoleRequirements",
            [typeof(MappingType)] = "MappingObject",
            [typeof(AttributeNameMappingType)] = "AttributeNameMapping",
            [typeof(InterfaceNameMappingType)] = "InterfaceNameMapping",
            [typeof(InterfaceIDMappingType)] = "InterfaceIDMapping",
            [typeof(RefSemanticType)] = "RefSemantic",
            [typeof(AttributeValueRequirementType)] = "Constraint",
            [typeof(OrdinalScaledTypeType)] = "OrdinalScaledType",
            [typeof(NominalScaledTypeType)] = "NominalScaledType",
            [typeof(UnknownTypeType)] = "UnknownType",
        };

        /// <summary>
        /// The CAEX tag of elements of the wrapper type (or of its nearest CAEX base type).
        /// </summary>
        public static string TagName(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
                if (Tags.TryGetValue(t, out var tag)) return tag;
            throw new ArgumentException($"{type.Name} wraps no CAEX element.", nameof(type));
        }

        public static bool IsCAEXTag(string tagName) => Constructors.ContainsKey(tagName);

        /// <summary>
        /// Whether elements of the wrapper's kind carry an ID in the schema.
        /// </summary>
        public static bool HasID(CAEXWrapper wrapper) => wrapper is CAEXObject && wrapper is not AttributeTypeType && wrapper is not AttributeValueRequirementType
            && !(wrapper is InternalLinkType && CAEXDocument.SchemaOf(wrapper.Node) == CAEXDocument.CAEXSchema.CAEX2_15);

        public static CAEXWrapper Wrap(XElement element)
        {
            if (element == null) return null;
            if (element.Annotation<CAEXWrapper>() is { } wrapper) return wrapper;
            if (!Constructors.TryGetValue(element.Name.LocalName, out var constructor)) return null;
            wrapper = constructor(element);
            element.AddAnnotation(wrapper);
            return wrapper;
        }

        /// <summary>
        /// The wrapper of the element as the type T; a wrapper of the wrong kind is replaced by T.
        /// </summary>
        public static T Wrap<T>(XElement element) where T : CAEXWrapper
        {
            if (Wrap(element) is T wrapper) return wrapper;
            return (T)Activator.CreateInstance(typeof(T), element);
        }
    }
}
