// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;
using Aml.Engine.CAEX;
using Aml.Engine.Xml.Extensions;

namespace Aml.Engine.AmlObjects
{
    /// <summary>
    /// The classes of the AutomationML standard libraries that the editor knows by path.
    /// </summary>
    internal static class StandardClass
    {
        /// <summary>
        /// Whether the interface class (or one of its base classes; for an external interface, its
        /// class) is the standard class at the path, or the reference names it, with or without an
        /// alias.
        /// </summary>
        public static bool Is(InterfaceClassType caexInterface, string standardPath)
        {
            if (caexInterface == null) return false;
            if (Names(caexInterface.RefBaseClassPath, standardPath)) return true;
            IClassWithBaseClassReference caexClass = caexInterface as InterfaceFamilyType ?? caexInterface.BaseClass;
            return caexClass != null && caexClass.GetReferenceHierarchy().Any(c => Names(c.CAEXPath(), standardPath) || Names(c.RefBaseClassPath, standardPath));
        }

        private static bool Names(string path, string standardPath)
            => !string.IsNullOrEmpty(path) && CAEXPathBuilder.RemoveAlias(path) == standardPath;

        /// <summary>
        /// The path of the standard class, with the alias of the library's document.
        /// </summary>
        public static string Reference(string alias, string standardPath) => string.IsNullOrEmpty(alias) ? standardPath : alias + CAEXPathBuilder.AliasSeparator + standardPath;
    }

    /// <summary>
    /// The interface classes of the AutomationML interface class library.
    /// </summary>
    public static class AutomationMLInterfaceClassLib
    {
        public const string AutomationMLBaseInterface = "AutomationMLInterfaceClassLib/AutomationMLBaseInterface";
        public const string ExternalDataConnector = AutomationMLBaseInterface + "/ExternalDataConnector";
        public const string COLLADAInterface = ExternalDataConnector + "/COLLADAInterface";
        public const string PLCopenXMLInterface = ExternalDataConnector + "/PLCopenXMLInterface";
        public const string VariableInterface = PLCopenXMLInterface + "/VariableInterface";
        public const string Port = AutomationMLBaseInterface + "/Port";

        public static bool IsExternalDataConnector(this InterfaceClassType caexInterface) => StandardClass.Is(caexInterface, ExternalDataConnector);

        public static bool IsCOLLADAInterface(this InterfaceClassType caexInterface) => StandardClass.Is(caexInterface, COLLADAInterface);

        public static bool IsPLCopenXMLInterface(this InterfaceClassType caexInterface) => StandardClass.Is(caexInterface, PLCopenXMLInterface);

        public static bool IsVariableInterface(this InterfaceClassType caexInterface) => StandardClass.Is(caexInterface, VariableInterface);

        /// <summary>
        /// Makes the interface an AutomationML base interface (named after it unless named).
        /// </summary>
        public static void MakeAutomationMLBaseInterface(ExternalInterfaceType caexInterface, string alias)
        {
            caexInterface.RefBaseClassPath = StandardClass.Reference(alias, AutomationMLBaseInterface);
            if (string.IsNullOrEmpty(caexInterface.Name) || caexInterface.Name == caexInterface.TagName) caexInterface.Name = "AutomationMLBaseInterface";
        }
    }

    /// <summary>
    /// The attribute types of the AutomationML base attribute type library.
    /// </summary>
    public static class AutomationMLBaseAttributeTypeLib
    {
        public const string Library = "AutomationMLBaseAttributeTypeLib";

        private static bool IsOfType(AttributeType attribute, string typeName)
            => attribute != null && (attribute.Name == typeName || CAEXPathBuilder.RemoveAlias(attribute.RefAttributeType ?? "") == Library + "/" + typeName);

        /// <summary>
        /// Whether the attribute gives the MIME type of external data.
        /// </summary>
        public static bool IsMIMEType(this AttributeType attribute) => IsOfType(attribute, "MIMEType");

        /// <summary>
        /// Whether the attribute gives the URI of external data.
        /// </summary>
        public static bool IsRefUri(this AttributeType attribute) => IsOfType(attribute, "refURI") || attribute?.AttributeDataType == "xs:anyURI";

        internal static bool IsFrame(AttributeType attribute) => IsOfType(attribute, "Frame");
    }

    /// <summary>
    /// The frame attribute of AutomationML: the position (x, y, z) and rotation (rx, ry, rz) of an
    /// object.
    /// </summary>
    public static class FrameAttributeType
    {
        private static readonly string[] Coordinates = { "x", "y", "z", "rx", "ry", "rz" };

        public static bool IsFrameAttribute(AttributeType attribute) => AutomationMLBaseAttributeTypeLib.IsFrame(attribute);

        /// <summary>
        /// A new, detached frame attribute with its six coordinates, all 0.
        /// </summary>
        public static AttributeType Create(CAEXDocument document, string alias)
        {
            var frame = document.Create<AttributeType>();
            frame.Name = "Frame";
            frame.RefAttributeType = StandardClass.Reference(alias, AutomationMLBaseAttributeTypeLib.Library + "/Frame");
            foreach (var coordinate in Coordinates)
            {
                var attribute = frame.Attribute.Append(coordinate);
                attribute.AttributeDataType = "xs:double";
                attribute.Unit = coordinate.StartsWith("r") ? "degree" : "m";
                attribute.DefaultValue = "0";
                attribute.Value = "0";
            }
            return frame;
        }
    }

    /// <summary>
    /// List attributes (an AutomationML best practice): an attribute typed as ordered or unordered
    /// list whose nested attributes are the items.
    /// </summary>
    public static class ListAttribute
    {
        private const string Ordered = AutomationMLBaseAttributeTypeLib.Library + "/OrderedListType";
        private const string Unordered = AutomationMLBaseAttributeTypeLib.Library + "/UnorderedListType";

        public static bool IsListAttribute(this AttributeType attribute)
            => attribute != null && CAEXPathBuilder.RemoveAlias(attribute.RefAttributeType ?? "") is Ordered or Unordered;

        /// <summary>
        /// Adds a list attribute with count items of the data type, named itemName plus their
        /// number, to the owner.
        /// </summary>
        public static AttributeType CreateListAttribute(IObjectWithAttributes owner, string name, int count, string dataType, string itemName, bool isOrdered, string alias)
        {
            var list = owner.Attribute.Append(name);
            list.RefAttributeType = StandardClass.Reference(alias, isOrdered ? Ordered : Unordered);
            for (int i = 1; i <= count; i++)
            {
                var item = list.Attribute.Append($"{itemName}{i}");
                if (!string.IsNullOrEmpty(dataType)) item.AttributeDataType = dataType;
            }
            return list;
        }
    }

    /// <summary>
    /// A group: an internal element with the AutomationML Group role that holds mirrors of the
    /// elements it groups.
    /// </summary>
    public class AMLGroup : InternalElementType
    {
        public const string GroupRole = "AutomationMLBaseRoleClassLib/AutomationMLBaseRole/Group";

        public AMLGroup(XElement node) : base(node)
        {
        }

        public bool IsGroup => RoleReferences.Any(r => r.RoleReference is { } path && (CAEXPathBuilder.RemoveAlias(path) == GroupRole || r.RoleClass?.ClassIsDerivedFrom(GroupRole) == true));

        /// <summary>
        /// The grouped elements (mirrors of their masters).
        /// </summary>
        public NamedElementSequence<InternalElementType> AMLGroupInternalElement => InternalElement;

        /// <summary>
        /// The name of the facet that the group belongs to (its AssociatedFacet attribute).
        /// </summary>
        public string AssociatedFacet
        {
            get => Attribute["AssociatedFacet"]?.Value;
            set
            {
                var attribute = Attribute["AssociatedFacet"] ?? Attribute.Append("AssociatedFacet");
                attribute.AttributeDataType = "xs:string";
                attribute.Value = value;
            }
        }

        /// <summary>
        /// The facets of the element the group belongs to.
        /// </summary>
        public IEnumerable<AMLFacet> AssociableFacets()
            => (Node.Parent?.CreateCAEXWrapper() as SystemUnitClassType)?.InternalElement.Select(e => new AMLFacet(e.Node)).Where(f => f.IsFacet) ?? Enumerable.Empty<AMLFacet>();

        public static AMLGroup Create(CAEXDocument document, string name, string alias) => new(Roles.Create(document, name, alias, GroupRole).Node);
    }

    /// <summary>
    /// A facet: an internal element with the AutomationML Facet role that shows a selection of
    /// the attributes and interfaces of its parent (by their names).
    /// </summary>
    public class AMLFacet : InternalElementType
    {
        public const string FacetRole = "AutomationMLBaseRoleClassLib/AutomationMLBaseRole/Facet";

        public AMLFacet(XElement node) : base(node)
        {
        }

        public bool IsFacet => RoleReferences.Any(r => r.RoleReference is { } path && (CAEXPathBuilder.RemoveAlias(path) == FacetRole || r.RoleClass?.ClassIsDerivedFrom(FacetRole) == true));

        public NamedElementSequence<AttributeType> FacetAttribute => Attribute;

        public NamedElementSequence<ExternalInterfaceType> FacetExternalInterface => ExternalInterface;

        public static AMLFacet Create(CAEXDocument document, string name, string alias) => new(Roles.Create(document, name, alias, FacetRole).Node);
    }

    /// <summary>
    /// A port: an interface of the AutomationML Port class.
    /// </summary>
    public static class AMLPort
    {
        public static ExternalInterfaceType Create(CAEXDocument document, string name, string alias)
        {
            var port = document.Create<ExternalInterfaceType>();
            port.Name = name;
            port.ID = CAEXObject.NewGUID;
            port.RefBaseClassPath = StandardClass.Reference(alias, AutomationMLInterfaceClassLib.Port);
            return port;
        }
    }

    /// <summary>
    /// A system unit class seen with its AutomationML facets.
    /// </summary>
    public class AMLSystemUnitClass
    {
        private readonly SystemUnitClassType _systemUnitClass;

        public AMLSystemUnitClass(SystemUnitClassType systemUnitClass) => _systemUnitClass = systemUnitClass;

        public IEnumerable<AMLFacet> AMLFacets => _systemUnitClass.InternalElement.Select(e => new AMLFacet(e.Node)).Where(f => f.IsFacet);
    }

    internal static class Roles
    {
        /// <summary>
        /// A new, detached internal element with the name, a new ID and the role as requirement.
        /// </summary>
        public static InternalElementType Create(CAEXDocument document, string name, string alias, string rolePath)
        {
            var element = document.Create<InternalElementType>();
            element.Name = name;
            element.ID = CAEXObject.NewGUID;
            element.AddRoleClassReference(StandardClass.Reference(alias, rolePath));
            return element;
        }
    }
}
