// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;
using Aml.Engine.Xml.Extensions;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// A reference of a system unit or internal element to a role class: a supported role class
    /// or a role requirement.
    /// </summary>
    public interface IObjectWithRoleReference : ICAEXWrapper
    {
        /// <summary>
        /// The path of the role class.
        /// </summary>
        string RoleReference { get; set; }

        RoleFamilyType RoleClass { get; set; }
    }

    /// <summary>
    /// A class that instances are made from.
    /// </summary>
    public interface IInstantiable : ICAEXWrapper
    {
        /// <summary>
        /// A new, detached instance of the class for the document: named after the class,
        /// referencing it, and holding copies of the class's attributes and interfaces (with those
        /// it inherits), with new IDs.
        /// </summary>
        CAEXBasicObject CreateClassInstance(CAEXDocument document);
    }

    /// <summary>
    /// An instance of a class, which can be brought up to date with it.
    /// </summary>
    public interface IInstance : ICAEXWrapper
    {
        /// <summary>
        /// Adds copies of the class's attributes, interfaces and (for internal elements) internal
        /// elements that the instance lacks.
        /// </summary>
        void UpdateInstance();
    }

    /// <summary>
    /// Making instances of classes and keeping them up to date.
    /// </summary>
    internal static class Instances
    {
        /// <summary>
        /// The content of the class that an instance gets, in schema order: its own and its
        /// inherited elements of the tags.
        /// </summary>
        private static IEnumerable<XElement> ClassContent(IClassWithBaseClassReference caexClass, params string[] tags)
        {
            foreach (var tag in tags)
            {
                var own = caexClass.Node.Elements(caexClass.Node.Name.Namespace + tag).Where(e => e.Attribute("ChangeMode")?.Value != "delete");
                var inherited = tag switch
                {
                    "Attribute" => caexClass.GetInheritedAttributes(false).Select(a => a.Node),
                    "ExternalInterface" => caexClass.GetInheritedInterfaces(false).Select(i => i.Node),
                    "InternalElement" => caexClass.InheritedElements<InternalElementType>().Select(i => i.Node),
                    _ => Enumerable.Empty<XElement>(),
                };
                foreach (var element in own.Concat(inherited)) yield return element;
            }
        }

        /// <summary>
        /// A detached instance (with the tag) of the class for the document.
        /// </summary>
        public static XElement Create(CAEXObject caexClass, CAEXDocument document, string tag, string referenceAttribute, params string[] contentTags)
        {
            var schema = document?.Schema ?? caexClass.CAEXSchema();
            XNamespace ns = CAEXDocument.Namespace(schema);
            var instance = new XElement(ns + tag);
            if (tag != "RoleRequirements") instance.SetAttributeValue("Name", caexClass.Name);
            foreach (var element in ClassContent((IClassWithBaseClassReference)caexClass, contentTags))
                instance.Add(new XElement(element));
            CAEXObject.AssignNewIDs(instance);
            if (tag is "InternalElement" or "ExternalInterface") instance.SetAttributeValue("ID", CAEXObject.NewGUID);
            if (document != null)
            {
                instance.AddAnnotation(document);
                CAEXDocument.AdoptNamespace(instance, ns);
            }
            instance.SetAttributeValue(referenceAttribute, document == null ? caexClass.CAEXPath() : ReferenceFrom(document, caexClass));
            return instance;
        }

        /// <summary>
        /// The path by which the document refers to the class (with an alias for a class of a
        /// referenced document).
        /// </summary>
        public static string ReferenceFrom(CAEXDocument document, CAEXObject caexClass)
        {
            var path = caexClass.CAEXPath();
            if (caexClass.CAEXDocument == document) return path;
            var resolver = Services.ServiceLocator.ExternalReferenceResolverService;
            return resolver?.IsExternal(document, caexClass.Node, out var alias, out _) == true && !string.IsNullOrEmpty(alias) ? alias + CAEXPathBuilder.AliasSeparator + path : path;
        }

        /// <summary>
        /// Adds copies of the class content that the instance lacks (by name).
        /// </summary>
        public static void Update(CAEXWrapper instance, IClassWithBaseClassReference caexClass, params string[] contentTags)
        {
            if (caexClass == null) return;
            foreach (var element in ClassContent(caexClass, contentTags).ToList())
            {
                var name = element.Attribute("Name")?.Value;
                if (name != null && instance.Node.Elements(element.Name).Any(e => e.Attribute("Name")?.Value == name)) continue;
                var copy = new XElement(element);
                CAEXObject.AssignNewIDs(copy);
                copy.RemoveAnnotations<InheritedElement>();
                instance.Insert(copy.CreateCAEXWrapper());
            }
        }
    }

    public partial class RoleFamilyType : IInstantiable
    {
        /// <summary>
        /// A role requirement for the role class, with its attributes and interfaces.
        /// </summary>
        public RoleRequirementsType CreateClassInstance(CAEXDocument document)
            => (RoleRequirementsType)Instances.Create(this, document, "RoleRequirements", "RefBaseRoleClassPath", "Attribute", "ExternalInterface").CreateCAEXWrapper();

        CAEXBasicObject IInstantiable.CreateClassInstance(CAEXDocument document) => CreateClassInstance(document);
    }

    public partial class SystemUnitFamilyType : IInstantiable
    {
        /// <summary>
        /// An internal element made from the class, with its attributes, interfaces, internal
        /// elements, links and supported roles.
        /// </summary>
        public InternalElementType CreateClassInstance(CAEXDocument document)
            => (InternalElementType)Instances.Create(this, document, "InternalElement", "RefBaseSystemUnitPath", "Attribute", "ExternalInterface", "InternalElement", "SupportedRoleClass", "InternalLink").CreateCAEXWrapper();

        CAEXBasicObject IInstantiable.CreateClassInstance(CAEXDocument document) => CreateClassInstance(document);

        /// <summary>
        /// Replaces the supported role that the role class derives from by the role class (or adds
        /// it when there is none).
        /// </summary>
        public void ReplaceRoleClassReference(RoleFamilyType roleClass)
        {
            var generic = SupportedRoleClass.FirstOrDefault(r => r.RoleClass is { } role && !role.Equals(roleClass) && roleClass.ClassIsDerivedFrom(role.CAEXPath()));
            (generic ?? SupportedRoleClass.Append()).RoleClass = roleClass;
        }
    }

    public partial class InterfaceFamilyType : IInstantiable
    {
        public ExternalInterfaceType CreateClassInstance(CAEXDocument document)
            => (ExternalInterfaceType)Instances.Create(this, document, "ExternalInterface", "RefBaseClassPath", "Attribute", "ExternalInterface").CreateCAEXWrapper();

        CAEXBasicObject IInstantiable.CreateClassInstance(CAEXDocument document) => CreateClassInstance(document);
    }

    public partial class AttributeFamilyType : IInstantiable
    {
        /// <summary>
        /// An attribute made from the attribute type, with its data type, unit, default value,
        /// semantics, constraints and nested attributes.
        /// </summary>
        public AttributeType CreateClassInstance(CAEXDocument document)
        {
            var instance = Instances.Create(this, document, "Attribute", "RefAttributeType", "DefaultValue", "RefSemantic", "Constraint", "Attribute");
            var attribute = (AttributeType)instance.CreateCAEXWrapper();
            attribute.AttributeDataType = AttributeDataType;
            attribute.Unit = Unit;
            return attribute;
        }

        CAEXBasicObject IInstantiable.CreateClassInstance(CAEXDocument document) => CreateClassInstance(document);
    }

    public partial class SupportedRoleClassType : IObjectWithRoleReference
    {
        public string RoleReference
        {
            get => RefRoleClassPath;
            set => RefRoleClassPath = value;
        }

        public RoleFamilyType RoleClass
        {
            get => ClassInheritance.Resolve<RoleFamilyType>(this, RefRoleClassPath);
            set => RefRoleClassPath = ClassInheritance.ReferenceTo(this, value);
        }
    }

    public partial class RoleRequirementsType : IObjectWithRoleReference, IInstance
    {
        public string RoleReference
        {
            get => RefBaseRoleClassPath;
            set => RefBaseRoleClassPath = value;
        }

        public RoleFamilyType RoleClass
        {
            get => ClassInheritance.Resolve<RoleFamilyType>(this, RefBaseRoleClassPath);
            set => RefBaseRoleClassPath = ClassInheritance.ReferenceTo(this, value);
        }

        public void UpdateInstance() => Instances.Update(this, RoleClass, "Attribute", "ExternalInterface");

        /// <summary>
        /// Whether the attribute is one of the required role class (or of its base classes).
        /// </summary>
        public bool IsAssignableRoleClassAttribute(AttributeType attribute)
            => attribute != null && RoleClass is { } role && role.GetDerivedAttributes(true).Any(a => a.Name == attribute.Name);

        public bool IsAssignableRoleClassInterface(ExternalInterfaceType externalInterface)
            => externalInterface != null && RoleClass is { } role && role.GetDerivedInterfaces(true).Any(i => i.Name == externalInterface.Name);

        private IEnumerable<RoleRequirementsType> AllRequirements => Node.Parent?.CreateCAEXWrapper() is InternalElementType element ? element.RoleRequirements : new[] { this };

        /// <summary>
        /// The attributes of the required roles of the internal element that no mapping names
        /// yet. With more than one required role, each is named "Role.Attribute".
        /// </summary>
        public IEnumerable<AttributeType> UnAssignedQualifiedRoleClassAttributesOfMultipleRoles
            => Unassigned(r => r.GetDerivedAttributes(true), "AttributeNameMapping", "RoleAttributeName");

        public IEnumerable<ExternalInterfaceType> UnAssignedQualifiedRoleClassInterfacesOfMultipleRoles
            => Unassigned(r => r.GetDerivedInterfaces(true), "InterfaceNameMapping", "RoleInterfaceName");

        private IEnumerable<T> Unassigned<T>(Func<RoleFamilyType, IEnumerable<T>> elements, string mappingTag, string mappingAttribute) where T : CAEXObject
        {
            var requirements = AllRequirements.ToList();
            var mapped = new HashSet<string>(Node.Parent?.Descendants(XName(mappingTag)).Select(m => m.Attribute(mappingAttribute)?.Value).Where(v => v != null) ?? Enumerable.Empty<string>());
            foreach (var role in requirements.Select(r => r.RoleClass).Where(r => r != null))
            {
                foreach (var element in elements(role))
                {
                    if (requirements.Count > 1) element.Name = role.Name + "." + element.Name;
                    if (!mapped.Contains(element.Name)) yield return element;
                }
            }
        }
    }

    public partial class SystemUnitClassType
    {
        /// <summary>
        /// The supported role classes and (of internal elements) role requirements.
        /// </summary>
        public IEnumerable<IObjectWithRoleReference> RoleReferences
            => SupportedRoleClass.Cast<IObjectWithRoleReference>().Concat(this is InternalElementType element ? element.RoleRequirements : Enumerable.Empty<IObjectWithRoleReference>());

        /// <summary>
        /// Whether the role class is referenced by the element (and, unless ownOnly, by the
        /// supported roles of its base classes).
        /// </summary>
        public bool HasRoleClassReference(RoleFamilyType roleClass, bool ownOnly)
        {
            if (roleClass == null) return false;
            var references = RoleReferences.Select(r => r.RoleClass);
            if (!ownOnly && this is IClassWithBaseClassReference caexClass)
                references = references.Concat(caexClass.GetReferenceHierarchy(false).OfType<SystemUnitClassType>().SelectMany(c => c.SupportedRoleClass).Select(r => r.RoleClass));
            return references.Any(r => r != null && r.Equals(roleClass));
        }

        /// <summary>
        /// Whether the element references a role class that the role class derives from.
        /// </summary>
        public bool HasGenericRoleClassReference(RoleFamilyType roleClass)
            => roleClass != null && RoleReferences.Select(r => r.RoleClass).Any(r => r != null && !r.Equals(roleClass) && roleClass.ClassIsDerivedFrom(r.CAEXPath()));
    }

    public partial class InternalElementType : IInstance
    {
        /// <summary>
        /// The system unit class the element is an instance of.
        /// </summary>
        public SystemUnitFamilyType Reference => SystemUnitClass;

        public void UpdateInstance() => Instances.Update(this, SystemUnitClass, "Attribute", "ExternalInterface", "InternalElement");

        /// <summary>
        /// Adds a reference to the role class at the path: a supported role class when
        /// asSupportedRoleClass (or when CAEX 2.15 allows no second role requirement), a role
        /// requirement otherwise. With avoidDuplicates, an existing reference to the role is
        /// returned instead.
        /// </summary>
        public IObjectWithRoleReference AddRoleClassReference(string rolePath, bool asSupportedRoleClass = false, bool avoidDuplicates = false)
        {
            if (avoidDuplicates && RoleReferences.FirstOrDefault(r => r.RoleReference == rolePath) is { } existing) return existing;
            if (!asSupportedRoleClass && this.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15 && RoleRequirements.Exists) asSupportedRoleClass = true;
            if (asSupportedRoleClass)
            {
                var supported = SupportedRoleClass.Append();
                supported.RefRoleClassPath = rolePath;
                return supported;
            }
            var requirement = RoleRequirements.Append();
            requirement.RefBaseRoleClassPath = rolePath;
            return requirement;
        }

        public IObjectWithRoleReference AddRoleClassReference(RoleFamilyType roleClass, bool asSupportedRoleClass = false, bool avoidDuplicates = false)
            => roleClass == null ? null : AddRoleClassReference(ClassInheritance.ReferenceTo(this, roleClass), asSupportedRoleClass, avoidDuplicates);

        /// <summary>
        /// A new, detached system unit class made from the element: its name, content and roles
        /// (role requirements become supported roles), with new IDs.
        /// </summary>
        public SystemUnitFamilyType CreateSystemUnitClass()
        {
            var caexClass = new XElement(XName("SystemUnitClass"), new XAttribute("Name", Name ?? "SystemUnitClass"));
            foreach (var element in Node.Elements().Where(e => e.Name.LocalName is not ("RoleRequirements" or "MappingObject")))
                caexClass.Add(new XElement(element));
            foreach (var requirement in RoleRequirements.Where(r => !string.IsNullOrEmpty(r.RefBaseRoleClassPath)))
                caexClass.Add(new XElement(XName("SupportedRoleClass"), new XAttribute("RefRoleClassPath", requirement.RefBaseRoleClassPath)));
            CAEXObject.AssignNewIDs(caexClass);
            caexClass.SetAttributeValue("ID", NewGUID);
            if (CAEXDocument is { } document) caexClass.AddAnnotation(document);
            return (SystemUnitFamilyType)caexClass.CreateCAEXWrapper();
        }
    }

    public partial class ExternalInterfaceType : IInstance
    {
        public InterfaceFamilyType Reference => BaseClass;

        public void UpdateInstance() => Instances.Update(this, BaseClass, "Attribute", "ExternalInterface");
    }

    public partial class AttributeType : IInstance
    {
        public AttributeFamilyType Reference => BaseClass;

        public AttributeFamilyType AttributeTypeReference => BaseClass;

        /// <summary>
        /// The object whose attribute tree holds the attribute: the nearest owner that is no
        /// attribute.
        /// </summary>
        public CAEXBasicObject AttributeTreeOwner => Node.Ancestors().Select(e => e.CreateCAEXWrapper()).OfType<CAEXBasicObject>().FirstOrDefault(o => o is not AttributeType);

        public void UpdateInstance() => Instances.Update(this, BaseClass, "Attribute");

        /// <summary>
        /// A new, detached attribute type made from the attribute: its data type, unit, value (as
        /// default value), semantics, constraints and nested attributes.
        /// </summary>
        public AttributeFamilyType CreateAttributeType()
        {
            var type = new XElement(XName("AttributeType"), Node.Attributes().Where(a => a.Name.LocalName != "RefAttributeType"));
            foreach (var element in Node.Elements())
                type.Add(element.Name.LocalName == "Value" ? new XElement(XName("DefaultValue"), element.Nodes()) : new XElement(element));
            if (type.Elements(XName("DefaultValue")).Count() > 1) type.Elements(XName("DefaultValue")).Skip(1).Remove();
            Reorder(type);
            if (CAEXDocument is { } document) type.AddAnnotation(document);
            return (AttributeFamilyType)type.CreateCAEXWrapper();
        }

        private static void Reorder(XElement element)
        {
            var children = element.Elements().ToList();
            children.ForEach(c => c.Remove());
            children.ForEach(c => Schema.AMLSchemaManager.AddChild(element, c));
        }

        /// <summary>
        /// Makes the attribute anew from the attribute type: it keeps its name and value and
        /// takes the type's data type, unit, semantics, constraints and nested attributes.
        /// </summary>
        public void RecreateAttributeInstance(AttributeFamilyType attributeType)
        {
            if (attributeType == null) return;
            var value = Value;
            var fresh = attributeType.CreateClassInstance(CAEXDocument);
            Node.Elements().Where(e => !Schema.AMLSchemaManager.IsHeader(e.Name.LocalName)).Remove();
            foreach (var element in fresh.Node.Elements().Where(e => !Schema.AMLSchemaManager.IsHeader(e.Name.LocalName)).ToList())
            {
                element.Remove();
                Schema.AMLSchemaManager.AddChild(Node, element);
            }
            RefAttributeType = fresh.RefAttributeType;
            AttributeDataType = attributeType.AttributeDataType;
            Unit = attributeType.Unit;
            if (value != null) Value = value;
        }
    }
}
