// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;
using Aml.Engine.Xml.Extensions;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// An attribute type: a name, a data type and unit, default and current value, semantic
    /// references, constraints and nested attributes. Attributes and the attribute types of an
    /// attribute type library share it.
    /// </summary>
    public partial class AttributeTypeType : CAEXObject, IObjectWithAttributes
    {
        public AttributeTypeType(XElement node) : base(node)
        {
        }

        public string AttributeDataType
        {
            get => GetXAttributeValue("AttributeDataType");
            set => SetXAttributeValue("AttributeDataType", value);
        }

        public string Unit
        {
            get => GetXAttributeValue("Unit");
            set => SetXAttributeValue("Unit", value);
        }

        /// <summary>
        /// The attribute type the attribute is made from (CAEX 3.0).
        /// </summary>
        public string RefAttributeType
        {
            get => GetXAttributeValue("RefAttributeType");
            set => SetXAttributeValue("RefAttributeType", value);
        }

        public string DefaultValue
        {
            get => ChildValue("DefaultValue");
            set => SetChildValue("DefaultValue", value);
        }

        public string Value
        {
            get => ChildValue("Value");
            set => SetChildValue("Value", value);
        }

        public CAEXSequence<RefSemanticType> RefSemantic => new(this, "RefSemantic");

        public NamedElementSequence<AttributeValueRequirementType> Constraint => new(this, "Constraint");

        public NamedElementSequence<AttributeType> Attribute => new(this, "Attribute");
    }

    /// <summary>
    /// An attribute of a CAEX object.
    /// </summary>
    public partial class AttributeType : AttributeTypeType
    {
        public AttributeType(XElement node) : base(node)
        {
        }

        public static Func<XElement, AttributeType> Constructor => node => node == null ? null : new AttributeType(node);
    }

    /// <summary>
    /// An attribute type of an attribute type library with its derived attribute types (CAEX 3.0).
    /// </summary>
    public partial class AttributeFamilyType : AttributeTypeType
    {
        public AttributeFamilyType(XElement node) : base(node)
        {
        }

        public NamedElementSequence<AttributeFamilyType> AttributeType => new(this, "AttributeType");
    }

    /// <summary>
    /// A reference from an attribute to the attribute of a standard that defines its meaning.
    /// </summary>
    public partial class RefSemanticType : CAEXBasicObject
    {
        public RefSemanticType(XElement node) : base(node)
        {
        }

        public string CorrespondingAttributePath
        {
            get => GetXAttributeValue("CorrespondingAttributePath");
            set => SetXAttributeValue("CorrespondingAttributePath", value);
        }
    }

    /// <summary>
    /// A constraint on the value of an attribute: ordinal (a range), nominal (a list of allowed
    /// values) or unknown (a text).
    /// </summary>
    public partial class AttributeValueRequirementType : CAEXObject
    {
        public AttributeValueRequirementType(XElement node) : base(node)
        {
        }

        public OrdinalScaledTypeType OrdinalScaledType => LazyChild<OrdinalScaledTypeType>("OrdinalScaledType");

        public NominalScaledTypeType NominalScaledType => LazyChild<NominalScaledTypeType>("NominalScaledType");

        public UnknownTypeType UnknownType => LazyChild<UnknownTypeType>("UnknownType");
    }

    /// <summary>
    /// The common part of the three constraint kinds.
    /// </summary>
    public abstract partial class ConstraintType : CAEXWrapper, IAttributeValueType
    {
        protected ConstraintType(XElement node) : base(node)
        {
        }

        public AttributeTypeType AttributeTypeDefiningAttribute => Node.Parent?.Parent?.CreateCAEXWrapper() as AttributeTypeType
            ?? Node.Annotation<PendingParent>()?.Parent.Parent?.CreateCAEXWrapper() as AttributeTypeType;

        public string AttributeDataType => AttributeTypeDefiningAttribute?.AttributeDataType;
    }

    /// <summary>
    /// A constraint that allows the values between a minimum and a maximum, or one required value.
    /// </summary>
    public partial class OrdinalScaledTypeType : ConstraintType
    {
        public OrdinalScaledTypeType(XElement node) : base(node)
        {
        }
    }

    /// <summary>
    /// A constraint that allows the values of a list.
    /// </summary>
    public partial class NominalScaledTypeType : ConstraintType
    {
        public NominalScaledTypeType(XElement node) : base(node)
        {
        }
    }

    /// <summary>
    /// A constraint given as a text.
    /// </summary>
    public partial class UnknownTypeType : ConstraintType
    {
        public UnknownTypeType(XElement node) : base(node)
        {
        }

        public string Requirements { get => ChildValue("Requirements"); set => SetChildValue("Requirements", value); }
    }
}
