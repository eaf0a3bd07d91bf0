// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;
using Aml.Engine.Services;
using Aml.Engine.Xml.Extensions;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// Marks a copy of an element of a base class that a derived class shows as its own: the
    /// class it was inherited into and the element it copies.
    /// </summary>
    internal sealed record InheritedElement(XElement Owner, XElement Source);

    /// <summary>
    /// Base classes and what classes inherit from them. A class has the attributes and
    /// interfaces (and, for system units, internal elements) of its base classes, except those it
    /// overrides with an element of the same name or deletes with an element of that name whose
    /// ChangeMode is "delete". Inherited elements are given as read-only copies.
    /// </summary>
    public static class ClassInheritance
    {
        /// <summary>
        /// The object that the reference path names, in the owner's document or, through an alias,
        /// in a referenced document.
        /// </summary>
        internal static T Resolve<T>(CAEXWrapper owner, string path) where T : CAEXObject
            => string.IsNullOrEmpty(path) || owner.CAEXDocument is not { } document || LookupService.IsID(path) ? null : document.FindByPath(path, true) as T;

        /// <summary>
        /// The path by which the owner's document refers to the class: with the alias of its
        /// document when the class is in a referenced document.
        /// </summary>
        internal static string ReferenceTo(CAEXWrapper owner, CAEXObject target)
        {
            if (target == null) return null;
            var path = target.CAEXPath();
            var document = owner.CAEXDocument;
            if (document == null || target.CAEXDocument == document || target.CAEXDocument == null) return path;
            return ServiceLocator.ExternalReferenceResolverService?.IsExternal(document, target.Node, out var alias, out _) == true && !string.IsNullOrEmpty(alias)
                ? alias + CAEXPathBuilder.AliasSeparator + path : path;
        }

        /// <summary>
        /// The class, its base class, the base class of that, and so on (without the class itself
        /// unless includeSelf); a cycle ends the chain.
        /// </summary>
        public static IEnumerable<IClassWithBaseClassReference> GetReferenceHierarchy(this IClassWithBaseClassReference caexClass, bool includeSelf = true)
        {
            var seen = new HashSet<XElement>();
            for (var current = caexClass; current != null && seen.Add(current.Node); current = current.BaseClassObject() as IClassWithBaseClassReference)
                if (includeSelf || current != caexClass) yield return current;
        }

        internal static CAEXObject BaseClassObject(this IClassWithBaseClassReference caexClass)
            => caexClass is CAEXWrapper wrapper ? Resolve<CAEXObject>(wrapper, caexClass.RefBaseClassPath) : null;

        private static bool IsDeletion(XElement element) => element.Attribute("ChangeMode")?.Value == "delete";

        private static IEnumerable<XElement> Own(XElement owner, string tag) => owner.Elements(owner.Name.Namespace + tag);

        /// <summary>
        /// The elements with the tag that the class has through its base classes: the base classes'
        /// own and inherited ones, less those the class overrides or deletes.
        /// </summary>
        private static IEnumerable<XElement> Inherited(IClassWithBaseClassReference caexClass, string tag, HashSet<XElement> seen)
        {
            if (!seen.Add(caexClass.Node) || caexClass.BaseClassObject() is not IClassWithBaseClassReference baseClass) return Enumerable.Empty<XElement>();
            var hidden = new HashSet<string>(Own(caexClass.Node, tag).Select(e => e.Attribute("Name")?.Value));
            var fromBase = Own(baseClass.Node, tag).Where(e => !IsDeletion(e)).Concat(Inherited(baseClass, tag, seen));
            return fromBase.Where(e => !hidden.Contains(e.Attribute("Name")?.Value)).ToList();
        }

        private static IEnumerable<T> Effective<T>(IClassWithBaseClassReference caexClass, string tag, bool includeOwn) where T : CAEXWrapper
        {
            var inherited = Inherited(caexClass, tag, new HashSet<XElement>()).Select(e => InheritedCopy(caexClass.Node, e)).OfType<T>();
            return includeOwn ? Own(caexClass.Node, tag).Where(e => !IsDeletion(e)).Select(e => e.CreateCAEXWrapper()).OfType<T>().Concat(inherited) : inherited;
        }

        private static CAEXWrapper InheritedCopy(XElement owner, XElement source)
        {
            var copy = new XElement(source);
            copy.AddAnnotation(new InheritedElement(owner, source));
            if (CAEXDocument.Document(source) is { } document) copy.AddAnnotation(document);
            return copy.CreateCAEXWrapper();
        }

        private static string TagOf<T>() => typeof(T) == typeof(AttributeType) ? "Attribute" : CAEXWrapperFactory.TagName(typeof(T));

        /// <summary>
        /// The elements of type T that the class inherits from its base classes (as copies).
        /// </summary>
        public static IEnumerable<T> InheritedElements<T>(this IClassWithBaseClassReference caexClass) where T : CAEXObject
            => Effective<T>(caexClass, TagOf<T>(), false);

        /// <summary>
        /// The attributes the class inherits (as copies), after its own ones when includeOwn.
        /// </summary>
        public static IEnumerable<AttributeType> GetInheritedAttributes(this IClassWithBaseClassReference caexClass, bool includeOwn)
            => Effective<AttributeType>(caexClass, "Attribute", includeOwn);

        public static IEnumerable<ExternalInterfaceType> GetInheritedInterfaces(this IClassWithBaseClassReference caexClass, bool includeOwn)
            => Effective<ExternalInterfaceType>(caexClass, "ExternalInterface", includeOwn);

        /// <summary>
        /// The attributes of a role class with those of its base classes.
        /// </summary>
        public static IEnumerable<AttributeType> GetDerivedAttributes(this RoleFamilyType roleClass, bool includeOwn) => roleClass.GetInheritedAttributes(includeOwn);

        public static IEnumerable<ExternalInterfaceType> GetDerivedInterfaces(this RoleFamilyType roleClass, bool includeOwn) => roleClass.GetInheritedInterfaces(includeOwn);

        /// <summary>
        /// The supported roles of a system unit class with those of its base classes (a role
        /// given twice counts once).
        /// </summary>
        public static IEnumerable<SupportedRoleClassType> GetInheritedSupportedRoles(this SystemUnitFamilyType caexClass)
            => caexClass.GetReferenceHierarchy().OfType<SystemUnitClassType>().SelectMany(c => c.SupportedRoleClass)
                .Where(r => r.ChangeMode != ChangeMode.Delete).GroupBy(r => r.RefRoleClassPath).Select(g => g.First());

        /// <summary>
        /// Whether the element belongs to a base class of the class (or is a copy inherited into it).
        /// </summary>
        public static bool IsInherited(this IClassWithBaseClassReference caexClass, CAEXBasicObject element)
        {
            if (caexClass == null || element?.Node == null) return false;
            if (element.Node.Annotation<InheritedElement>() is { } inherited) return inherited.Owner == caexClass.Node;
            var owner = element.Node.Parent;
            return owner != caexClass.Node && caexClass.GetReferenceHierarchy(false).Any(b => b.Node == owner);
        }

        /// <summary>
        /// The elements with the tag of the class and of its base classes; elements that the
        /// comparer finds equal are given once, the class's own first.
        /// </summary>
        public static IEnumerable<XElement> AllElementsFromBaseClassAndSelf<T>(this IClassWithBaseClassReference<T> caexClass, string tagName, IEqualityComparer<XElement> elementsAreEqual = null) where T : CAEXObject
        {
            var all = caexClass.GetReferenceHierarchy().SelectMany(c => Own(c.Node, tagName));
            return elementsAreEqual == null ? all : all.Distinct(elementsAreEqual);
        }

        /// <summary>
        /// Whether the class is the class at the path or derives from it.
        /// </summary>
        public static bool ClassIsDerivedFrom(this IClassWithBaseClassReference caexClass, string classPath)
        {
            var path = CAEXPathBuilder.RemoveAlias(classPath);
            return caexClass.GetReferenceHierarchy().Any(c => c.CAEXPath() == path);
        }

        /// <summary>
        /// The reference by which the class would name the class at the path as its base class,
        /// or null when that class is missing, of another kind, or the class itself or one derived
        /// from it.
        /// </summary>
        public static string BaseClassReference(this IClassWithBaseClassReference caexClass, string classPath)
        {
            if (caexClass is not CAEXWrapper owner) return null;
            var target = owner.CAEXDocument?.FindByPath(classPath, true);
            if (target is not IClassWithBaseClassReference targetClass || target.TagName != owner.TagName) return null;
            if (targetClass.GetReferenceHierarchy().Any(c => c.Node == owner.Node)) return null;
            return ReferenceTo(owner, target);
        }
    }

    public partial class RoleClassType
    {
        public string ReferencedClassName => CAEXPathBuilder.PathPartObjectNames(RefBaseClassPath, this.CAEXSchema()).LastOrDefault();

        public RoleFamilyType BaseClass
        {
            get => ClassInheritance.Resolve<RoleFamilyType>(this, RefBaseClassPath);
            set => RefBaseClassPath = ClassInheritance.ReferenceTo(this, value);
        }
    }

    public partial class InterfaceClassType
    {
        public string ReferencedClassName => CAEXPathBuilder.PathPartObjectNames(RefBaseClassPath, this.CAEXSchema()).LastOrDefault();

        public InterfaceFamilyType BaseClass
        {
            get => ClassInheritance.Resolve<InterfaceFamilyType>(this, RefBaseClassPath);
            set => RefBaseClassPath = ClassInheritance.ReferenceTo(this, value);
        }
    }

    public partial class SystemUnitFamilyType
    {
        public string ReferencedClassName => CAEXPathBuilder.PathPartObjectNames(RefBaseClassPath, this.CAEXSchema()).LastOrDefault();

        public SystemUnitFamilyType BaseClass
        {
            get => ClassInheritance.Resolve<SystemUnitFamilyType>(this, RefBaseClassPath);
            set => RefBaseClassPath = ClassInheritance.ReferenceTo(this, value);
        }
    }

    /// <summary>
    /// An internal element is made from its system unit class, which it names by
    /// RefBaseSystemUnitPath.
    /// </summary>
    public partial class InternalElementType
    {
        /// <summary>
        /// The system unit class the element is made from.
        /// </summary>
        public SystemUnitFamilyType SystemUnitClass
        {
            get => ClassInheritance.Resolve<SystemUnitFamilyType>(this, RefBaseSystemUnitPath);
            set => RefBaseSystemUnitPath = ClassInheritance.ReferenceTo(this, value);
        }
    }

    /// <summary>
    /// An attribute is made from its attribute type, which it names by RefAttributeType; an
    /// attribute type of a library derives from it as a class from its base class.
    /// </summary>
    public partial class AttributeTypeType
    {
        public string ReferencedClassName => CAEXPathBuilder.PathPartObjectNames(RefAttributeType, this.CAEXSchema()).LastOrDefault();

        public AttributeFamilyType BaseClass
        {
            get => ClassInheritance.Resolve<AttributeFamilyType>(this, RefAttributeType);
            set => RefAttributeType = ClassInheritance.ReferenceTo(this, value);
        }

        /// <summary>
        /// Whether the attribute is one the parent class has from a base class.
        /// </summary>
        public new bool IsInherited(IObjectWithAttributes parent) => parent is IClassWithBaseClassReference owner && owner.IsInherited(this);

        /// <summary>
        /// Whether the attribute replaces an attribute of the same name that its class would
        /// inherit.
        /// </summary>
        public bool IsOverridden
            => Node.Annotation<InheritedElement>() == null && CAEXParent is IClassWithBaseClassReference owner
               && owner.BaseClassObject() is IClassWithBaseClassReference baseClass && baseClass.GetInheritedAttributes(true).Any(a => a.Name == Name);
    }

    public partial class AttributeFamilyType : IClassWithBaseClassReference<AttributeFamilyType>
    {
        string IClassWithBaseClassReference.RefBaseClassPath
        {
            get => RefAttributeType;
            set => RefAttributeType = value;
        }
    }

    public partial class CAEXObject
    {
        /// <summary>
        /// Whether the object is a copy of an element of a base class, shown in a derived class.
        /// </summary>
        public bool IsInherited => Node?.Annotation<InheritedElement>() != null;
    }
}
