// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;
using Aml.Engine.Xml.Extensions;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// A role class.
    /// </summary>
    public partial class RoleClassType : CAEXObject, IClassWithBaseClassReference<RoleFamilyType>, IClassWithExternalInterface
    {
        public RoleClassType(XElement node) : base(node)
        {
        }

        public string RefBaseClassPath
        {
            get => GetXAttributeValue("RefBaseClassPath");
            set => SetXAttributeValue("RefBaseClassPath", value);
        }

        public NamedElementSequence<AttributeType> Attribute => new(this, "Attribute");

        public NamedElementSequence<ExternalInterfaceType> ExternalInterface => new(this, "ExternalInterface");
    }

    /// <summary>
    /// A role class with its derived role classes.
    /// </summary>
    public partial class RoleFamilyType : RoleClassType
    {
        public RoleFamilyType(XElement node) : base(node)
        {
        }

        public NamedElementSequence<RoleFamilyType> RoleClass => new(this, "RoleClass");
    }

    /// <summary>
    /// An interface class.
    /// </summary>
    public partial class InterfaceClassType : CAEXObject, IObjectWithAttributes, IClassWithExternalInterface
    {
        public InterfaceClassType(XElement node) : base(node)
        {
        }

        public string RefBaseClassPath
        {
            get => GetXAttributeValue("RefBaseClassPath");
            set => SetXAttributeValue("RefBaseClassPath", value);
        }

        public NamedElementSequence<AttributeType> Attribute => new(this, "Attribute");

        /// <summary>
        /// The nested interfaces (CAEX 3.0).
        /// </summary>
        public NamedElementSequence<ExternalInterfaceType> ExternalInterface => new(this, "ExternalInterface");

        /// <summary>
        /// The attribute that names the external file of the interface (the refURI attribute).
        /// </summary>
        public AmlObjects.RefURIAttributeType RefURIAttribute
            => Attribute.FirstOrDefault(a => a.Name == "refURI" || a.AttributeDataType == "xs:anyURI") is { } attribute ? new AmlObjects.RefURIAttributeType(attribute.Node) : null;
    }

    /// <summary>
    /// An interface class with its derived interface classes.
    /// </summary>
    public partial class InterfaceFamilyType : InterfaceClassType, IClassWithBaseClassReference<InterfaceFamilyType>
    {
        public InterfaceFamilyType(XElement node) : base(node)
        {
        }

        public NamedElementSequence<InterfaceFamilyType> InterfaceClass => new(this, "InterfaceClass");
    }

    /// <summary>
    /// An interface of a system unit, internal element, role class or role requirement.
    /// </summary>
    public partial class ExternalInterfaceType : InterfaceClassType
    {
        public ExternalInterfaceType(XElement node) : base(node)
        {
        }

        /// <summary>
        /// The object the interface belongs to: the nearest owner that is no interface.
        /// </summary>
        public CAEXObject AssociatedObject => Node.Ancestors().Select(a => a.CreateCAEXWrapper()).OfType<CAEXObject>().FirstOrDefault(o => o is not ExternalInterfaceType);
    }

    /// <summary>
    /// A system unit class.
    /// </summary>
    public partial class SystemUnitClassType : CAEXObject, IObjectWithAttributes, IClassWithExternalInterface, IInternalElementContainer
    {
        public SystemUnitClassType(XElement node) : base(node)
        {
        }

        public NamedElementSequence<AttributeType> Attribute => new(this, "Attribute");

        public NamedElementSequence<ExternalInterfaceType> ExternalInterface => new(this, "ExternalInterface");

        public NamedElementSequence<InternalElementType> InternalElement => new(this, "InternalElement");

        public CAEXSequence<SupportedRoleClassType> SupportedRoleClass => new(this, "SupportedRoleClass");

        public NamedElementSequence<InternalLinkType> InternalLink => new(this, "InternalLink");
    }

    /// <summary>
    /// A system unit class with its derived system unit classes.
    /// </summary>
    public partial class SystemUnitFamilyType : SystemUnitClassType, IClassWithBaseClassReference<SystemUnitFamilyType>
    {
        public SystemUnitFamilyType(XElement node) : base(node)
        {
        }

        public string RefBaseClassPath
        {
            get => GetXAttributeValue("RefBaseClassPath");
            set => SetXAttributeValue("RefBaseClassPath", value);
        }

        public NamedElementSequence<SystemUnitFamilyType> SystemUnitClass => new(this, "SystemUnitClass");
    }

    /// <summary>
    /// An element of an instance hierarchy (or of a system unit class).
    /// </summary>
    public partial class InternalElementType : SystemUnitClassType
    {
        public InternalElementType(XElement node) : base(node)
        {
        }

        /// <summary>
        /// The system unit class (or internal element) the element is made from.
        /// </summary>
        public string RefBaseSystemUnitPath
        {
            get => GetXAttributeValue("RefBaseSystemUnitPath");
            set => SetXAttributeValue("RefBaseSystemUnitPath", value);
        }

        public CAEXSequence<RoleRequirementsType> RoleRequirements => new(this, "RoleRequirements");

        /// <summary>
        /// The mapping of the element's attributes and interfaces to those of its roles (CAEX 3.0).
        /// </summary>
        public MappingType MappingObject => LazyChild<MappingType>("MappingObject");
    }

    /// <summary>
    /// A role class that a system unit supports.
    /// </summary>
    public partial class SupportedRoleClassType : CAEXBasicObject
    {
        public SupportedRoleClassType(XElement node) : base(node)
        {
        }

        public string RefRoleClassPath
        {
            get => GetXAttributeValue("RefRoleClassPath");
            set => SetXAttributeValue("RefRoleClassPath", value);
        }

        /// <summary>
        /// The mapping of attributes and interfaces to the role (CAEX 2.15).
        /// </summary>
        public MappingType MappingObject => LazyChild<MappingType>("MappingObject");
    }

    /// <summary>
    /// A role that an internal element requires, with the attributes and interfaces it asks for.
    /// </summary>
    public partial class RoleRequirementsType : CAEXBasicObject, IObjectWithAttributes, IObjectWithExternalInterface
    {
        public RoleRequirementsType(XElement node) : base(node)
        {
        }

        public string RefBaseRoleClassPath
        {
            get => GetXAttributeValue("RefBaseRoleClassPath");
            set => SetXAttributeValue("RefBaseRoleClassPath", value);
        }

        public NamedElementSequence<AttributeType> Attribute => new(this, "Attribute");

        public NamedElementSequence<ExternalInterfaceType> ExternalInterface => new(this, "ExternalInterface");
    }

    /// <summary>
    /// A link between two external interfaces, each named "ID:InterfaceName" (or by the ID of the
    /// interface itself).
    /// </summary>
    public partial class InternalLinkType : CAEXObject
    {
        public InternalLinkType(XElement node) : base(node)
        {
        }

        public static Func<XElement, InternalLinkType> Constructor => node => node == null ? null : new InternalLinkType(node);

        public string RefPartnerSideA
        {
            get => GetXAttributeValue("RefPartnerSideA");
            set => SetXAttributeValue("RefPartnerSideA", value);
        }

        public string RefPartnerSideB
        {
            get => GetXAttributeValue("RefPartnerSideB");
            set => SetXAttributeValue("RefPartnerSideB", value);
        }
    }
}
