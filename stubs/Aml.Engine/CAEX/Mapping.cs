// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;
using Aml.Engine.Xml.Extensions;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// A mapping object: maps the attributes and interfaces of a system unit or internal element
    /// to those of a role (below a SupportedRoleClass in CAEX 2.15, below an InternalElement in
    /// CAEX 3.0).
    /// </summary>
    public partial class MappingType : CAEXObject
    {
        public MappingType(XElement node) : base(node)
        {
        }

        public string RefBaseRoleClassPath
        {
            get => GetXAttributeValue("RefBaseRoleClassPath");
            set => SetXAttributeValue("RefBaseRoleClassPath", value);
        }

        public CAEXSequence<AttributeNameMappingType> AttributeNameMapping => new(this, "AttributeNameMapping");

        public CAEXSequence<InterfaceNameMappingType> InterfaceNameMapping => new(this, "InterfaceNameMapping");
    }

    /// <summary>
    /// An element that a mapping can name, with the value the mapping uses for it (its name or
    /// ID).
    /// </summary>
    public partial class MappedElement<T> : Tuple<T, string> where T : CAEXObject
    {
        public MappedElement(T element, string value) : base(element, value)
        {
        }

        public AttributeType Attribute => Item1 as AttributeType;

        public ExternalInterfaceType Interface => Item1 as ExternalInterfaceType;
    }

    /// <summary>
    /// One mapping of a system unit element (attribute or interface) to a role element, named by
    /// two XML attributes.
    /// </summary>
    public abstract partial class MappingElementType<T> : CAEXBasicObject where T : CAEXObject
    {
        protected MappingElementType(XElement node) : base(node)
        {
        }

        protected abstract string SystemUnitAttributeKey { get; }

        protected abstract string RoleAttributeKey { get; }

        /// <summary>
        /// The value by which the mapping names an element: its name, or its ID for ID mappings.
        /// </summary>
        protected virtual string Key(T element) => element.Name;

        /// <summary>
        /// The system unit class or internal element whose elements are mapped.
        /// </summary>
        public SystemUnitClassType MappingSystemUnitClass => Node.Ancestors().Select(a => a.CreateCAEXWrapper()).OfType<SystemUnitClassType>().FirstOrDefault();

        /// <summary>
        /// The elements of the system unit that the mapping can name.
        /// </summary>
        public IEnumerable<MappedElement<T>> SystemUnitClassMappingElements
            => MappingSystemUnitClass == null ? Enumerable.Empty<MappedElement<T>>() : Candidates(MappingSystemUnitClass).Select(e => new MappedElement<T>(e, Key(e)));

        /// <summary>
        /// The elements of the mapped roles that the mapping can name: those of the role
        /// requirements and of the role classes (with their base classes when includeInherited).
        /// </summary>
        public IEnumerable<MappedElement<T>> RoleClassMappingElements(bool includeInherited = false)
        {
            var owners = new List<CAEXWrapper>();
            var mapping = Node.Parent?.CreateCAEXWrapper() as MappingType;
            if (mapping?.CAEXParent is SupportedRoleClassType supported)
            {
                owners.AddRange(RoleClasses(supported.RefRoleClassPath, includeInherited));
            }
            else if (MappingSystemUnitClass is InternalElementType element)
            {
                foreach (var requirement in element.RoleRequirements.Where(r => string.IsNullOrEmpty(mapping?.RefBaseRoleClassPath) || r.RefBaseRoleClassPath == mapping.RefBaseRoleClassPath))
                {
                    owners.Add(requirement);
                    owners.AddRange(RoleClasses(requirement.RefBaseRoleClassPath, includeInherited));
                }
            }
            return owners.SelectMany(Candidates).Select(e => new MappedElement<T>(e, Key(e)));
        }

        private IEnumerable<CAEXWrapper> RoleClasses(string path, bool includeInherited)
        {
            if (Node.Document == null || string.IsNullOrEmpty(path)) yield break;
            if (CAEXDocument?.FindByPath(path, true) is not RoleFamilyType role) yield break;
            foreach (var current in includeInherited ? role.GetReferenceHierarchy().OfType<CAEXWrapper>() : new[] { role })
                yield return current;
        }

        private static IEnumerable<T> Candidates(CAEXWrapper owner) => owner.Node.Elements(owner.XName(typeof(T) == typeof(AttributeType) ? "Attribute" : "ExternalInterface")).Select(e => e.CreateCAEXWrapper()).OfType<T>();

        public T SystemUnitClassElement
        {
            get => SystemUnitClassMappingElements.FirstOrDefault(m => m.Item2 == GetXAttributeValue(SystemUnitAttributeKey))?.Item1;
            set => SetXAttributeValue(SystemUnitAttributeKey, value == null ? null : Key(value));
        }

        public T RoleClassElement
        {
            get => RoleClassMappingElements(true).FirstOrDefault(m => m.Item2 == GetXAttributeValue(RoleAttributeKey))?.Item1;
            set => SetXAttributeValue(RoleAttributeKey, value == null ? null : Key(value));
        }

        /// <summary>
        /// Maps a role element that the roles do not hold yet: a copy goes into the first role
        /// requirement of the internal element, and the mapping names it.
        /// </summary>
        public void AddRoleClassElement(T element)
        {
            if (element == null) return;
            var requirement = (MappingSystemUnitClass as InternalElementType)?.RoleRequirements.First;
            if (requirement != null && requirement.Insert(element.Copy(true, true) as T))
            {
                RoleClassElement = requirement.Node.Elements(element.Node.Name).Last().CreateCAEXWrapper() as T;
                return;
            }
            RoleClassElement = element;
        }
    }

    public partial class AttributeNameMappingType : MappingElementType<AttributeType>
    {
        public AttributeNameMappingType(XElement node) : base(node)
        {
        }

        protected override string SystemUnitAttributeKey => "SystemUnitAttributeName";

        protected override string RoleAttributeKey => "RoleAttributeName";

        public string SystemUnitAttributeName { get => GetXAttributeValue(SystemUnitAttributeKey); set => SetXAttributeValue(SystemUnitAttributeKey, value); }

        public string RoleAttributeName { get => GetXAttributeValue(RoleAttributeKey); set => SetXAttributeValue(RoleAttributeKey, value); }

        /// <summary>
        /// The mapped role attribute.
        /// </summary>
        public AttributeType RoleAttribute => RoleClassElement;
    }

    public partial class InterfaceNameMappingType : MappingElementType<ExternalInterfaceType>
    {
        public InterfaceNameMappingType(XElement node) : base(node)
        {
        }

        protected override string SystemUnitAttributeKey => "SystemUnitInterfaceName";

        protected override string RoleAttributeKey => "RoleInterfaceName";

        public string SystemUnitInterfaceName { get => GetXAttributeValue(SystemUnitAttributeKey); set => SetXAttributeValue(SystemUnitAttributeKey, value); }

        public string RoleInterfaceName { get => GetXAttributeValue(RoleAttributeKey); set => SetXAttributeValue(RoleAttributeKey, value); }

        /// <summary>
        /// The mapped role interface.
        /// </summary>
        public ExternalInterfaceType RoleInterface => RoleClassElement;
    }

    public partial class InterfaceIDMappingType : MappingElementType<ExternalInterfaceType>
    {
        public InterfaceIDMappingType(XElement node) : base(node)
        {
        }

        protected override string SystemUnitAttributeKey => "SystemUnitInterfaceID";

        protected override string RoleAttributeKey => "RoleInterfaceID";

        protected override string Key(ExternalInterfaceType element) => element.ID;

        public string SystemUnitInterfaceID { get => GetXAttributeValue(SystemUnitAttributeKey); set => SetXAttributeValue(SystemUnitAttributeKey, value); }

        public string RoleInterfaceID { get => GetXAttributeValue(RoleAttributeKey); set => SetXAttributeValue(RoleAttributeKey, value); }
    }
}
