// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Commands;
using Aml.Engine.Xml.Extensions;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// A part of a CAEX file (a library or instance hierarchy) at which the file can be split.
    /// </summary>
    public interface ISplitPoint : ICAEXWrapper
    {
    }

    public partial class InstanceHierarchyType : ISplitPoint { }
    public partial class InterfaceClassLibType : ISplitPoint { }
    public partial class RoleClassLibType : ISplitPoint { }
    public partial class SystemUnitClassLibType : ISplitPoint { }
    public partial class AttributeTypeLibType : ISplitPoint { }
}

namespace Aml.Engine.Services
{
    /// <summary>
    /// Rewrites the references of a document that point into (or, without alias, at) a part that
    /// moves between documents.
    /// </summary>
    internal static class References
    {
        public static void Rewrite(XElement scope, Func<string, string> rewrite)
        {
            foreach (var reference in CAEXReference.All(scope).Where(r => !CAEXReference.InternalLinkAttributes.Contains(r.ReferenceAttributeName)).ToList())
            {
                var value = reference.ReferenceAttributeValue;
                var newValue = string.IsNullOrEmpty(value) ? null : rewrite(value);
                if (newValue != null && newValue != value) reference.SetValue(newValue);
            }
        }

        public static bool StartsWithPath(string value, string path)
            => value == path || value.Length > path.Length && value.StartsWith(path, StringComparison.Ordinal) && value[path.Length] is '/' or '.';
    }

    /// <summary>
    /// Moves libraries and instance hierarchies marked as split points into a document of their
    /// own, which the remaining document then references by an alias.
    /// </summary>
    public class SplitService
    {
        private readonly HashSet<XElement> _points = new();

        public static SplitService Register()
        {
            var service = new SplitService();
            ServiceLocator.Register(service);
            return service;
        }

        public void SetSplitPoint(ISplitPoint point)
        {
            if (point?.Node != null) _points.Add(point.Node);
        }

        public void RemoveSplitPoint(ISplitPoint point)
        {
            if (point?.Node != null) _points.Remove(point.Node);
        }

        public IEnumerable<ISplitPoint> SplitPoints(CAEXDocument document)
            => _points.Where(p => p.Document != null && p.Document == document?.XDocument).Select(p => p.CreateCAEXWrapper()).OfType<ISplitPoint>().ToList();

        /// <summary>
        /// Moves the split points of the document into a new document for the path (saved there
        /// when the folder is known), references it by the alias and points the references to the
        /// moved parts through the alias. Returns the new document, or null when there is nothing
        /// to split or the alias is taken.
        /// </summary>
        public CAEXDocument Split(CAEXDocument document, string alias, string path) => Split(document, SplitPoints(document).ToList(), alias, path);

        /// <summary>
        /// Moves the one library or instance hierarchy of the document into a new document for the
        /// path, as Split does with the split points.
        /// </summary>
        public CAEXDocument Split(CAEXDocument document, ISplitPoint point, string alias, string path)
            => Split(document, point?.Node != null && point.Node.Document == document?.XDocument ? new List<ISplitPoint> { point } : new List<ISplitPoint>(), alias, path);

        private CAEXDocument Split(CAEXDocument document, List<ISplitPoint> points, string alias, string path)
        {
            if (points.Count == 0 || string.IsNullOrEmpty(alias) || document.ExternalReferenceFromAlias(alias) != null) return null;
            var external = CAEXDocument.New_CAEXDocument(document.Schema);
            external.CAEXFile.FileName = Path.GetFileName(path);
            var moved = points.Select(p => CAEXPathBuilder.BuildPath(p.Node, document.Schema)).ToList();
            foreach (var point in points)
            {
                external.CAEXFile.Import(point);
                point.Node.Remove();
                _points.Remove(point.Node);
            }
            var usedAliases = CAEXReference.All(external.XDocument.Root).Select(r => r.Alias).Where(a => a != null).Distinct();
            foreach (var reference in document.CAEXFile.ExternalReference.Where(r => usedAliases.Contains(r.Alias)))
                external.CAEXFile.ExternalReference.Insert(reference);
            References.Rewrite(document.XDocument.Root, value => CAEXPathBuilder.AliasFromReference(value) == null && moved.Any(m => References.StartsWithPath(value, m)) ? alias + CAEXPathBuilder.AliasSeparator + value : null);
            document.CAEXFile.ExternalReference.Append(("Alias", alias), ("Path", path));
            var folder = Path.IsPathRooted(path) ? null : Path.GetDirectoryName(document.FilePath ?? string.Empty);
            if (Path.IsPathRooted(path) || !string.IsNullOrEmpty(folder))
            {
                var file = Path.IsPathRooted(path) ? path : Path.GetFullPath(Path.Combine(folder, path));
                Directory.CreateDirectory(Path.GetDirectoryName(file)!);
                external.SaveToFile(file, true);
            }
            return external;
        }
    }

    /// <summary>
    /// Merges a referenced document into the referencing one.
    /// </summary>
    public interface IMerge
    {
        bool Merge(CAEXDocument document, ExternalReferenceType externalReference, out string[] messages, bool replace = true);
    }

    /// <summary>
    /// Takes the libraries and instance hierarchies of a referenced document into the referencing
    /// document: libraries it has already are replaced (or kept, without replace), the references
    /// through the alias become references into the document, the referenced document's own
    /// external references are taken over, and the external reference is removed.
    /// </summary>
    public class MergeService : IMerge
    {
        public static MergeService Register()
        {
            var service = new MergeService();
            ServiceLocator.Register<IMerge>(service);
            ServiceLocator.Register(service);
            return service;
        }

        public bool Merge(CAEXDocument document, ExternalReferenceType externalReference, out string[] messages, bool replace = true)
        {
            var resolver = ServiceLocator.ExternalReferenceResolverService ?? ExternalReferenceResolver.Register();
            var (external, message) = resolver.LoadOrGetReferencedDocument(externalReference);
            if (external == null)
            {
                messages = new[] { message };
                return false;
            }
            return Merge(document, externalReference, external, out messages, replace);
        }

        public bool Merge(CAEXDocument document, ExternalReferenceType externalReference, Stream stream, out string[] messages, bool replace = true)
        {
            CAEXDocument external;
            try
            {
                external = CAEXDocument.LoadFromStream(stream);
            }
            catch (System.Xml.XmlException e)
            {
                messages = new[] { $"The document of '{externalReference?.Alias}' could not be read: {e.Message}" };
                return false;
            }
            return Merge(document, externalReference, external, out messages, replace);
        }

        private static bool Merge(CAEXDocument document, ExternalReferenceType externalReference, CAEXDocument external, out string[] messages, bool replace)
        {
            var notes = new List<string>();
            if (document == null || externalReference?.Node.Parent == null)
            {
                messages = new[] { "There is no external reference to merge." };
                return false;
            }
            if (external.Schema != document.Schema)
                external = ServiceLocator.GetService<ISchemaTransform>()?.TransformTo(external, document.Schema) ?? new CAEXSchemaTransformer().TransformTo(external, document.Schema);
            var alias = externalReference.Alias;
            var file = document.CAEXFile;
            foreach (var part in external.XDocument.Root.Elements().Where(e => e.Name.LocalName is "InstanceHierarchy" or "InterfaceClassLib" or "RoleClassLib" or "SystemUnitClassLib" or "AttributeTypeLib"))
            {
                var name = part.Attribute("Name")?.Value;
                var existing = file.Node.Elements(file.XName(part.Name.LocalName)).FirstOrDefault(e => e.Attribute("Name")?.Value == name);
                if (existing != null)
                {
                    if (!replace)
                    {
                        notes.Add($"{part.Name.LocalName} '{name}' is in the document already and is kept.");
                        continue;
                    }
                    existing.Remove();
                    notes.Add($"{part.Name.LocalName} '{name}' is replaced.");
                }
                var imported = file.Import(part.CreateCAEXWrapper());
                if (imported != null) CaexCommand.Raise(document, new CAEXElementChangeEventArgs(imported.Node, file.Node, null, CAEXElementChangeMode.Merged));
            }
            foreach (var reference in external.CAEXFile.ExternalReference.Where(r => r.Alias != alias && document.ExternalReferenceFromAlias(r.Alias) == null))
                file.ExternalReference.Insert(reference);
            References.Rewrite(document.XDocument.Root, value => CAEXPathBuilder.AliasFromReference(value) == alias ? CAEXPathBuilder.RemoveAlias(value) : null);
            externalReference.Remove();
            messages = notes.ToArray();
            return true;
        }
    }
}
