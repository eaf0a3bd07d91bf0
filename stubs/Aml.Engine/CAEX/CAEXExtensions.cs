// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;
using Aml.Engine.Xml.Extensions;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// Paths, schema, document, library and base classes of CAEX objects.
    /// </summary>
    public static class CAEXExtensions
    {
        public static CAEXDocument CAEXDocument(this ICAEXWrapper caex) => CAEX.CAEXDocument.Document(caex?.Node);

        public static CAEXDocument.CAEXSchema CAEXSchema(this ICAEXWrapper caex) => CAEX.CAEXDocument.SchemaOf(caex?.Node);

        /// <summary>
        /// The CAEX path of the object in its document.
        /// </summary>
        public static string CAEXPath(this ICAEXWrapper caex) => caex?.Node == null ? null : CAEXPathBuilder.BuildPath(caex.Node, caex.CAEXSchema());

        /// <summary>
        /// The Name of the object, or null for objects without one.
        /// </summary>
        public static string Name(this ICAEXWrapper caex) => caex?.Node?.Attribute("Name")?.Value;

        /// <summary>
        /// The library or instance hierarchy that holds the object.
        /// </summary>
        public static CAEXObject Library(this ICAEXWrapper caex)
            => caex?.Node?.AncestorsAndSelf().FirstOrDefault(e => e.Parent?.Name.LocalName == "CAEXFile" && e.Attribute("Name") != null)?.CreateCAEXWrapper() as CAEXObject;


        /// <summary>
        /// The CAEXFile of the object's document.
        /// </summary>
        public static CAEXFileType CAEXFile(this ICAEXWrapper caex) => caex?.Node?.AncestorsAndSelf().Last().CreateCAEXWrapper() as CAEXFileType;

        /// <summary>
        /// The structure of the object's schema.
        /// </summary>
        public static Schema.AMLSchemaManager AMLSchemaManager(this ICAEXWrapper caex) => Schema.AMLSchemaManager.For(caex.CAEXSchema());

        /// <summary>
        /// The CAEX objects of the type below the object.
        /// </summary>
        public static IEnumerable<CAEXWrapper> Descendants(this ICAEXWrapper caex, Type type)
            => caex?.Node == null ? Enumerable.Empty<CAEXWrapper>() : caex.Node.Descendants().Select(e => e.CreateCAEXWrapper()).Where(type.IsInstanceOfType);

        /// <summary>
        /// The CAEX objects of type T below the object.
        /// </summary>
        public static IEnumerable<T> Descendants<T>(this ICAEXWrapper caex) where T : CAEXWrapper => caex.Descendants(typeof(T)).Cast<T>();

        /// <summary>
        /// The AutomationML edition of the object's document as it stands in file names: "AMLEd1"
        /// for CAEX 2.15 documents, "AMLEd2" for CAEX 3.0 documents.
        /// </summary>
        public static string AutomationMLEdition(this ICAEXWrapper caex)
            => caex.CAEXSchema() == CAEX.CAEXDocument.CAEXSchema.CAEX2_15 ? "AMLEd1" : "AMLEd2";

        /// <summary>
        /// The nearest object above the object that is a T.
        /// </summary>
        public static T FirstAncestor<T>(this ICAEXWrapper caex) where T : class
            => caex?.Node?.Ancestors().Select(e => e.CreateCAEXWrapper()).OfType<T>().FirstOrDefault();

        /// <summary>
        /// The objects of type T above the object, the nearest first.
        /// </summary>
        public static IEnumerable<T> Ancestors<T>(this ICAEXWrapper caex) where T : class
            => caex?.Node?.Ancestors().Select(e => e.CreateCAEXWrapper()).OfType<T>() ?? Enumerable.Empty<T>();

        public static T GetParent<T>(this ICAEXWrapper caex) where T : class => caex.FirstAncestor<T>();

        /// <summary>
        /// The nearest object above the object with the tag.
        /// </summary>
        public static CAEXWrapper FirstAncestor(this ICAEXWrapper caex, string tagName)
            => caex?.Node?.Ancestors().FirstOrDefault(e => e.Name.LocalName == tagName)?.CreateCAEXWrapper();

        /// <summary>
        /// The names of the object and of the objects above it, from the library down, joined by '/'.
        /// </summary>
        public static string GetFullNodePath(this ICAEXWrapper caex)
            => caex?.Node == null ? null : string.Join("/", caex.Node.AncestorsAndSelf().Reverse().Select(e => e.Attribute("Name")?.Value).Where(n => n != null));

        /// <summary>
        /// The object as a sequence of one.
        /// </summary>
        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }

        /// <summary>
        /// The child objects with the tag.
        /// </summary>
        public static IEnumerable<CAEXWrapper> CAEXChildren(this ICAEXWrapper caex, string tagName)
            => caex.Node.Elements(caex.Node.Name.Namespace + tagName).Select(e => e.CreateCAEXWrapper()).Where(w => w != null);

        private static readonly string[] ClassTags = { "RoleClass", "SystemUnitClass", "InterfaceClass", "AttributeType" };

        /// <summary>
        /// Inserts a copy of the source (from this or another document) into the target: renamed
        /// to newName when one is given, made unique among its siblings when
        /// NamedElementSequence.UniqueName is set, and without the classes nested in a class unless
        /// includeSubclasses. IDs that the target document has already are replaced. Returns the
        /// inserted object, or null when the target cannot hold it.
        /// </summary>
        public static CAEXWrapper Import(this ICAEXWrapper target, ICAEXWrapper source, string newName = null, bool includeSubclasses = true)
        {
            if (target is not CAEXWrapper owner || source?.Node == null) return null;
            var copy = new XElement(source.Node);
            copy.RemoveAnnotations<InheritedElement>();
            if (!includeSubclasses && ClassTags.Contains(copy.Name.LocalName)) copy.Elements(copy.Name).Remove();
            var taken = new HashSet<string>(owner.Node.Document?.Root?.DescendantsAndSelf().Select(e => e.Attribute("ID")?.Value).Where(v => v != null) ?? Enumerable.Empty<string>());
            if (copy.DescendantsAndSelf().Any(e => e.Attribute("ID") is { } id && taken.Contains(id.Value))) CAEXObject.AssignNewIDs(copy);
            if (!string.IsNullOrEmpty(newName)) copy.SetAttributeValue("Name", newName);
            var inserted = owner.InsertNode(copy.CreateCAEXWrapper(), false)?.CreateCAEXWrapper();
            if (inserted is CAEXObject named && NamedElementSequence.UniqueName)
                named.Name = Services.UniqueNameService.UniqueName(new NamedElementSequence<CAEXObject>(owner, named.TagName), named.Name, named);
            return inserted;
        }

        public static T Import<T>(this CAEXSequence<T> sequence, T source, string newName = null, bool includeSubclasses = true) where T : CAEXWrapper
            => sequence.CAEXOwner.Import(source, newName, includeSubclasses) as T;
    }
}