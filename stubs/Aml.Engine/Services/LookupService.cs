// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;
using Aml.Engine.CAEX;
using Aml.Engine.Xml.Extensions;

namespace Aml.Engine.Services
{
    /// <summary>
    /// A reference that the lookup service found affected by a rename or removal.
    /// </summary>
    public class UpdateEventArgs : EventArgs
    {
        public UpdateEventArgs(XElement referencedElement, ICAEXReference reference, string oldValue, string newValue)
        {
            ReferencedElement = referencedElement;
            CaexReference = reference;
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>
        /// The element the reference points to.
        /// </summary>
        public XElement ReferencedElement { get; }

        public ICAEXReference CaexReference { get; }

        public string OldValue { get; }

        public string NewValue { get; }
    }

    /// <summary>
    /// Finds CAEX objects by path and ID, and the references, mirrors and internal links that
    /// point to them. With auto update enabled, it rewrites the references to a renamed object
    /// and reports the references to renamed and removed objects.
    /// </summary>
    public class LookupService
    {
        private readonly Dictionary<XElement, string> _pendingRenames = new();

        public static LookupService Register()
        {
            var service = new LookupService();
            ServiceLocator.Register(service);
            return service;
        }

        public bool IsAutoUpdateEnabled { get; set; }

        public event EventHandler<UpdateEventArgs> ReferenceUpdated;

        #region find

        /// <summary>
        /// The object at the path; a path with an alias is followed into the referenced document
        /// when resolveExternal is set.
        /// </summary>
        public CAEXObject FindByPath(CAEXDocument document, string path, bool resolveExternal = false)
        {
            if (document == null || string.IsNullOrEmpty(path)) return null;
            var alias = CAEXPathBuilder.AliasFromReference(path);
            if (alias != null)
            {
                if (!resolveExternal) return null;
                document = ExternalDocument(document, alias);
                if (document == null) return null;
            }
            return CAEXPathBuilder.Resolve(document.XDocument.Root, path, document.Schema)?.CreateCAEXWrapper() as CAEXObject;
        }

        /// <summary>
        /// The object with the ID; the referenced documents are searched too when resolveExternal
        /// is set.
        /// </summary>
        public CAEXObject FindByID(CAEXDocument document, string id, bool resolveExternal = false)
        {
            if (document == null || string.IsNullOrEmpty(id)) return null;
            var found = document.XDocument.Root.Descendants().FirstOrDefault(e => e.Attribute("ID")?.Value == id)?.CreateCAEXWrapper() as CAEXObject;
            if (found != null || !resolveExternal) return found;
            return document.CAEXFile.ExternalReference.Select(e => ExternalDocument(document, e.Alias)).Where(d => d != null)
                .Select(d => FindByID(d, id)).FirstOrDefault(o => o != null);
        }

        private static CAEXDocument ExternalDocument(CAEXDocument document, string alias)
        {
            var reference = document.ExternalReferenceFromAlias(alias);
            var resolver = ServiceLocator.ExternalReferenceResolverService ?? ExternalReferenceResolver.Register();
            return reference == null ? null : resolver.LoadOrGetReferencedDocument(reference).Item1;
        }

        #endregion

        #region references

        private static bool IsPathReference(CAEXReference reference) => !CAEXReference.InternalLinkAttributes.Contains(reference.ReferenceAttributeName);

        /// <summary>
        /// The class and version references in the scope whose value is the path.
        /// </summary>
        public IEnumerable<ICAEXReference> ElementsWithCAEXPathReference(CAEXBasicObject scope, string path)
            => scope?.Node == null ? Enumerable.Empty<ICAEXReference>() : CAEXReference.All(scope.Node).Where(r => IsPathReference(r) && r.ReferenceAttributeValue == path);

        /// <summary>
        /// The class and version references in the scope, by their value.
        /// </summary>
        public ILookup<string, ICAEXReference> AllElementsWithCAEXPathReference(ICAEXWrapper scope)
            => CAEXReference.All(scope.Node).Where(r => IsPathReference(r) && !string.IsNullOrEmpty(r.ReferenceAttributeValue)).ToLookup(r => r.ReferenceAttributeValue, r => (ICAEXReference)r);

        /// <summary>
        /// The references in the scope that name an object by ID, by that ID: the interfaces of
        /// internal links and the masters of mirrors.
        /// </summary>
        public ILookup<string, ICAEXReference> AllElementsWithIDReference(CAEXBasicObject scope)
            => CAEXReference.All(scope.Node).Select(r => (Id: ReferencedID(r), Reference: r)).Where(r => r.Id != null).ToLookup(r => r.Id, r => (ICAEXReference)r.Reference);

        private static string ReferencedID(CAEXReference reference)
        {
            var value = reference.ReferenceAttributeValue;
            if (string.IsNullOrEmpty(value)) return null;
            if (CAEXReference.InternalLinkAttributes.Contains(reference.ReferenceAttributeName))
            {
                int separator = value.IndexOf(':');
                return separator < 0 ? value : value.Substring(0, separator);
            }
            return IsID(value) ? value : null;
        }

        /// <summary>
        /// Whether a reference value is an ID (a GUID, with or without braces) rather than a path.
        /// </summary>
        internal static bool IsID(string value) => Guid.TryParse(value?.Trim('{', '}'), out _);

        /// <summary>
        /// The references in the scope into the document with the alias (made by elements with
        /// the tag, when one is given).
        /// </summary>
        public IEnumerable<ICAEXReference> ElementsWithAliasReference(CAEXBasicObject scope, string alias, string tagName = "")
            => scope?.Node == null || string.IsNullOrEmpty(alias) ? Enumerable.Empty<ICAEXReference>()
                : CAEXReference.All(scope.Node).Where(r => r.Alias == alias && (string.IsNullOrEmpty(tagName) || r.CaexObject?.TagName == tagName));

        /// <summary>
        /// The references in the scope into other documents (made by elements with the tag, when
        /// one is given), by alias.
        /// </summary>
        public ILookup<string, ICAEXReference> AllElementsWithAliasReference(CAEXBasicObject scope, string tagName = "")
            => CAEXReference.All(scope.Node).Where(r => r.Alias != null && (string.IsNullOrEmpty(tagName) || r.CaexObject?.TagName == tagName)).ToLookup(r => r.Alias, r => (ICAEXReference)r);

        /// <summary>
        /// The classes (with the tag, when one is given) derived from the class at the path,
        /// directly or through other classes.
        /// </summary>
        public IEnumerable<CAEXObject> AllClassReferencesDeep(CAEXDocument document, string classPath, string tagName = "")
        {
            var found = new List<CAEXObject>();
            var paths = new Queue<string>(new[] { classPath });
            var seen = new HashSet<string> { classPath };
            while (paths.Count > 0)
            {
                var path = paths.Dequeue();
                foreach (var derived in ElementsWithCAEXPathReference(document.CAEXFile, path).Select(r => r.CaexObject)
                             .OfType<CAEXObject>().Where(c => c is IClassWithBaseClassReference && (string.IsNullOrEmpty(tagName) || c.TagName == tagName)))
                {
                    var derivedPath = derived.CAEXPath();
                    if (!seen.Add(derivedPath)) continue;
                    found.Add(derived);
                    paths.Enqueue(derivedPath);
                }
            }
            return found;
        }

        /// <summary>
        /// The external interfaces of the document that name an external file by a refURI attribute.
        /// </summary>
        public IEnumerable<ExternalInterfaceType> AllExternalDataReferences(CAEXDocument document)
            => document?.XDocument.Root.Descendants().Where(e => e.Name.LocalName == "ExternalInterface")
                .Select(e => e.CreateCAEXWrapper()).OfType<ExternalInterfaceType>().Where(i => i.RefURIAttribute != null) ?? Enumerable.Empty<ExternalInterfaceType>();

        #endregion

        #region mirrors and links

        private static IEnumerable<T> Referencing<T>(CAEXObject master, string tag, string attribute) where T : CAEXObject
            => string.IsNullOrEmpty(master?.ID) || master.Node.Document == null ? Enumerable.Empty<T>()
                : master.Node.Document.Root.Descendants(master.XName(tag)).Where(e => e.Attribute(attribute)?.Value == master.ID).Select(e => e.CreateCAEXWrapper()).OfType<T>();

        /// <summary>
        /// The internal elements that mirror the element (name its ID as their base).
        /// </summary>
        public IEnumerable<InternalElementType> InternalElementMirrors(InternalElementType master) => Referencing<InternalElementType>(master, "InternalElement", "RefBaseSystemUnitPath");

        public IEnumerable<ExternalInterfaceType> ExternalInterfaceMirrors(ExternalInterfaceType master) => Referencing<ExternalInterfaceType>(master, "ExternalInterface", "RefBaseClassPath");

        public IEnumerable<AttributeType> AttributeMirrors(AttributeType master) => Referencing<AttributeType>(master, "Attribute", "RefAttributeType");

        /// <summary>
        /// The internal links that connect the interface: by its ID, or by the ID of its owner and
        /// its name.
        /// </summary>
        public IEnumerable<InternalLinkType> InternalLinksToInterface(ExternalInterfaceType externalInterface)
            => externalInterface?.Node.Document == null ? Enumerable.Empty<InternalLinkType>() : InternalLinksTo(externalInterface.Node.Document, externalInterface.Node);

        /// <summary>
        /// The internal links that connect an interface of the element.
        /// </summary>
        public IEnumerable<InternalLinkType> InternalLinksToElement(InternalElementType element)
            => element?.Node.Document == null ? Enumerable.Empty<InternalLinkType>()
                : element.ExternalInterface.SelectMany(InternalLinksToInterface).Distinct();

        /// <summary>
        /// The system units and internal elements in the scope that hold internal links.
        /// </summary>
        public IEnumerable<SystemUnitClassType> AllElementsWithInternalLinks(CAEXBasicObject scope)
            => scope?.Node == null ? Enumerable.Empty<SystemUnitClassType>()
                : scope.Node.DescendantsAndSelf().Where(e => e.Elements(scope.XName("InternalLink")).Any()).Select(e => e.CreateCAEXWrapper()).OfType<SystemUnitClassType>();

        /// <summary>
        /// The internal links of the document that connect the interface or, for another element,
        /// any interface below it.
        /// </summary>
        internal static IEnumerable<InternalLinkType> InternalLinksTo(XNode scope, XElement target)
        {
            var document = scope as XDocument ?? scope.Document;
            if (document?.Root == null) return Enumerable.Empty<InternalLinkType>();
            var names = new HashSet<string>();
            foreach (var ei in target.DescendantsAndSelf().Where(e => e.Name.LocalName == "ExternalInterface"))
            {
                if (ei.Attribute("ID")?.Value is { Length: > 0 } id) names.Add(id);
                var owner = ei.Ancestors().FirstOrDefault(a => a.Name.LocalName != "ExternalInterface");
                if (owner?.Attribute("ID")?.Value is { Length: > 0 } ownerId) names.Add(ownerId + ":" + ei.Attribute("Name")?.Value);
            }
            return document.Root.Descendants().Where(e => e.Name.LocalName == "InternalLink"
                    && (names.Contains(e.Attribute("RefPartnerSideA")?.Value ?? "") || names.Contains(e.Attribute("RefPartnerSideB")?.Value ?? "")))
                .Select(e => e.CreateCAEXWrapper()).OfType<InternalLinkType>();
        }

        #endregion

        #region auto update

        /// <summary>
        /// Called before a change of a document: notes the path of an object that is renamed and
        /// reports the references to an object that is removed.
        /// </summary>
        internal void OnChanging(XObject changing, XObjectChange change)
        {
            if (!IsAutoUpdateEnabled || CAEXDocument.Document(changing)?.SupportsAutoUpdate != true) return;
            if (changing is XAttribute { Name.LocalName: "Name" } name && name.Parent?.CreateCAEXWrapper() is CAEXObject renamed)
                _pendingRenames[name.Parent] = renamed.CAEXPath();
            else if (changing is XElement removed && change == XObjectChange.Remove && removed.Document != null)
                ReportReferencesTo(removed);
        }

        /// <summary>
        /// Called after a change of a document: points the references to a renamed object (and
        /// the objects below it) at the new path.
        /// </summary>
        internal void OnChanged(XObject changed)
        {
            if (changed is not XAttribute { Name.LocalName: "Name" } name || name.Parent == null || !IsAutoUpdateEnabled) return;
            if (!_pendingRenames.Remove(name.Parent, out var oldPath) || string.IsNullOrEmpty(oldPath)) return;
            var newPath = (name.Parent.CreateCAEXWrapper() as CAEXObject)?.CAEXPath();
            if (newPath == oldPath || name.Document?.Root == null) return;
            foreach (var reference in CAEXReference.All(name.Document.Root).Where(IsPathReference).ToList())
            {
                var value = reference.ReferenceAttributeValue;
                var alias = CAEXPathBuilder.AliasFromReference(value);
                if (alias != null || value == null) continue;
                string newValue = value == oldPath ? newPath
                    : value.Length > oldPath.Length && value.StartsWith(oldPath, StringComparison.Ordinal) && value[oldPath.Length] is '/' or '.' ? newPath + value.Substring(oldPath.Length)
                    : null;
                if (newValue == null) continue;
                reference.SetValue(newValue);
                ReferenceUpdated?.Invoke(this, new UpdateEventArgs(name.Parent, reference, value, newValue));
            }
        }

        private void ReportReferencesTo(XElement removed)
        {
            var document = CAEXDocument.Document(removed);
            if (document == null) return;
            var paths = removed.DescendantsAndSelf().Where(e => e.Attribute("Name") != null)
                .Select(e => (Element: e, Path: CAEXPathBuilder.BuildPath(e, document.Schema))).ToList();
            var ids = removed.DescendantsAndSelf().Where(e => e.Attribute("ID") != null).ToDictionary(e => e.Attribute("ID").Value, e => e, StringComparer.Ordinal);
            foreach (var reference in CAEXReference.All(document.XDocument.Root).Where(r => !r.Element.AncestorsAndSelf().Contains(removed)).ToList())
            {
                var value = reference.ReferenceAttributeValue;
                if (string.IsNullOrEmpty(value)) continue;
                XElement target = null;
                if (ReferencedID(reference) is { } id && ids.TryGetValue(id, out var byId))
                {
                    var separator = value.IndexOf(':');
                    target = separator < 0 ? byId : byId.Elements(byId.Name.Namespace + "ExternalInterface").FirstOrDefault(e => e.Attribute("Name")?.Value == value.Substring(separator + 1)) ?? byId;
                }
                else target = paths.FirstOrDefault(p => p.Path == value).Element;
                if (target != null) ReferenceUpdated?.Invoke(this, new UpdateEventArgs(target, reference, value, value));
            }
        }

        #endregion
    }
}
