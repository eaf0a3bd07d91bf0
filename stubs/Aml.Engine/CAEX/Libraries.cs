// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// A class library of a CAEX file.
    /// </summary>
    public interface ICAEXLibrary : ICAEXWrapper
    {
        string Name { get; set; }

        string ID { get; set; }

        string Version { get; set; }
    }

    /// <summary>
    /// An instance hierarchy: the internal elements of a plant.
    /// </summary>
    public partial class InstanceHierarchyType : CAEXObject, IInternalElementContainer
    {
        public InstanceHierarchyType(XElement node) : base(node)
        {
        }

        public NamedElementSequence<InternalElementType> InternalElement => new(this, "InternalElement");
    }

    public partial class InterfaceClassLibType : CAEXObject, ICAEXLibrary, IDigitalSigned
    {
        public InterfaceClassLibType(XElement node) : base(node)
        {
        }

        public NamedElementSequence<InterfaceFamilyType> InterfaceClass => new(this, "InterfaceClass");
    }

    public partial class RoleClassLibType : CAEXObject, ICAEXLibrary, IDigitalSigned
    {
        public RoleClassLibType(XElement node) : base(node)
        {
        }

        public NamedElementSequence<RoleFamilyType> RoleClass => new(this, "RoleClass");
    }

    public partial class SystemUnitClassLibType : CAEXObject, ICAEXLibrary, IDigitalSigned
    {
        public SystemUnitClassLibType(XElement node) : base(node)
        {
        }

        public NamedElementSequence<SystemUnitFamilyType> SystemUnitClass => new(this, "SystemUnitClass");
    }

    public partial class AttributeTypeLibType : CAEXObject, ICAEXLibrary, IDigitalSigned
    {
        public AttributeTypeLibType(XElement node) : base(node)
        {
        }

        public NamedElementSequence<AttributeFamilyType> AttributeType => new(this, "AttributeType");
    }
}
