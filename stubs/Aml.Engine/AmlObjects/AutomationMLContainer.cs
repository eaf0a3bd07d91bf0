// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.IO.Packaging;

namespace Aml.Engine.AmlObjects
{
    /// <summary>
    /// An AutomationML container (.amlx): an Open Packaging package with root documents,
    /// libraries, schemas and the external data (COLLADA, PLCopen XML, any content) that the
    /// documents reference, each tied to the package or to its document by a relationship.
    /// </summary>
    public class AutomationMLContainer : IAMLFile
    {
        /// <summary>
        /// A kind of part of a container: the relationship type URI and the content type. Kinds
        /// sort in the order they are declared.
        /// </summary>
        public sealed class RelationshipType : IComparable<RelationshipType>
        {
            private const string Prefix = "http://schemas.automationml.org/container/relationship/";
            private static int _declared;
            private readonly int _order;

            private RelationshipType(string name, string mimeType)
            {
                Name = Prefix + name;
                MimeType = mimeType;
                _order = _declared++;
            }

            public int CompareTo(RelationshipType other) => other == null ? 1 : _order.CompareTo(other._order);

            public string Name { get; }

            public string MimeType { get; }

            public static RelationshipType Root { get; } = new("RootDocument", "model/vnd.automationml+xml");
            public static RelationshipType Library { get; } = new("Library", "model/vnd.automationml+xml");
            public static RelationshipType CAEXSchema { get; } = new("CAEXSchema", "text/xml");
            public static RelationshipType Collada { get; } = new("Collada", "model/vnd.collada+xml");
            public static RelationshipType ColladaSchema { get; } = new("ColladaSchema", "text/xml");
            public static RelationshipType PLCopenXml { get; } = new("PLCopenXml", "text/xml");
            public static RelationshipType PLCopenXmlSchema { get; } = new("PLCopenXmlSchema", "text/xml");
            public static RelationshipType AnyContent { get; } = new("AnyContent", "application/octet-stream");

            public override string ToString() => Name;
        }

        private readonly Stream _stream;

        /// <summary>
        /// Opens the container held in the stream (for writing too, when the stream allows it).
        /// </summary>
        public AutomationMLContainer(Stream stream)
        {
            _stream = stream;
            if (stream.CanSeek && stream.Position == stream.Length) stream.Position = 0;
            // A stream given only for reading may be closed by its owner: the container reads its own copy.
            if (!stream.CanWrite)
            {
                _stream = new MemoryStream();
                stream.CopyTo(_stream);
                _stream.Position = 0;
            }
            Package = Package.Open(_stream, FileMode.Open, stream.CanWrite ? FileAccess.ReadWrite : FileAccess.Read);
        }

        public AutomationMLContainer(Stream stream, FileMode mode, FileAccess access)
        {
            _stream = stream;
            Package = Package.Open(stream, mode, access);
        }

        public AutomationMLContainer(string path, FileMode mode, FileAccess access)
        {
            Package = Package.Open(path, mode, access);
            ContainerFilename = path;
        }

        public Package Package { get; private set; }

        public string ContainerFilename { get; set; }

        /// <summary>
        /// The compression of the parts added from now on.
        /// </summary>
        public CompressionOption CompressionMode { get; set; } = CompressionOption.Normal;

        /// <summary>
        /// The folder the parts were last extracted to.
        /// </summary>
        public string ExtractionDirectory { get; set; }

        /// <summary>
        /// The root documents of the container.
        /// </summary>
        public IEnumerable<PackagePart> RootParts => GetPartsByRelationShipType(RelationshipType.Root);

        /// <summary>
        /// A stream of the first root document, or null.
        /// </summary>
        public Stream RootDocumentStream() => RootParts.FirstOrDefault()?.GetStream(FileMode.Open, FileAccess.Read);

        public bool PartExists(Uri partUri) => Package.PartExists(partUri);

        public PackagePart GetPart(Uri partUri) => Package.PartExists(partUri) ? Package.GetPart(partUri) : null;

        public IEnumerable<PackagePart> GetParts() => Package.GetParts();

        /// <summary>
        /// The parts that the package, or any of its parts, relates to by the relationship type.
        /// </summary>
        public IEnumerable<PackagePart> GetPartsByRelationShipType(RelationshipType type)
            => Package.GetRelationshipsByType(type.Name)
                .Concat(Package.GetParts().Where(p => !p.Uri.OriginalString.EndsWith(".rels")).SelectMany(p => p.GetRelationshipsByType(type.Name)))
                .Select(r => PackUriHelper.ResolvePartUri(r.SourceUri, r.TargetUri)).Distinct().Where(Package.PartExists).Select(Package.GetPart);

        /// <summary>
        /// The parts that the part relates to by the relationship type.
        /// </summary>
        public IEnumerable<PackagePart> GetRelatedParts(PackagePart part, RelationshipType type)
            => part.GetRelationshipsByType(type.Name).Select(r => PackUriHelper.ResolvePartUri(r.SourceUri, r.TargetUri)).Where(Package.PartExists).Select(Package.GetPart);

        /// <summary>
        /// The relationships of the part (of the package, for none) by the type: (the source, the
        /// target, whether the target part exists).
        /// </summary>
        public List<(Uri source, Uri related, bool exists)> CheckRelatedParts(PackagePart part, RelationshipType type)
            => (part == null ? Package.GetRelationshipsByType(type.Name) : part.GetRelationshipsByType(type.Name))
                .Select(r => (r.SourceUri, PackUriHelper.ResolvePartUri(r.SourceUri, r.TargetUri)))
                .Select(r => (r.SourceUri, r.Item2, Package.PartExists(r.Item2))).ToList();

        private PackagePart AddPart(PackagePart related, Stream content, Uri partUri, RelationshipType type, string mimeType, bool replace)
        {
            if (Package.PartExists(partUri))
            {
                if (!replace) throw new InvalidOperationException($"The container already holds the part {partUri}.");
                Package.DeletePart(partUri);
            }
            var part = Package.CreatePart(partUri, mimeType ?? type.MimeType, CompressionMode);
            using (var target = part.GetStream(FileMode.Create, FileAccess.Write))
            {
                if (content.CanSeek) content.Position = 0;
                content.CopyTo(target);
            }
            if (related == null) Package.CreateRelationship(part.Uri, TargetMode.Internal, type.Name);
            else if (!related.GetRelationshipsByType(type.Name).Any(r => PackUriHelper.ResolvePartUri(r.SourceUri, r.TargetUri) == part.Uri))
                related.CreateRelationship(part.Uri, TargetMode.Internal, type.Name);
            return part;
        }

        private PackagePart AddFile(PackagePart related, string file, Uri partUri, RelationshipType type, string mimeType, bool replace)
        {
            using var stream = File.OpenRead(file);
            return AddPart(related, stream, partUri, type, mimeType, replace);
        }

        public PackagePart AddRoot(Stream content, Uri partUri) => AddPart(null, content, partUri, RelationshipType.Root, null, false);
        public PackagePart AddRoot(string file, Uri partUri) => AddFile(null, file, partUri, RelationshipType.Root, null, false);

        public PackagePart AddLibrary(Stream content, Uri partUri) => AddPart(null, content, partUri, RelationshipType.Library, null, false);
        public PackagePart AddLibrary(string file, Uri partUri) => AddFile(null, file, partUri, RelationshipType.Library, null, false);
        public PackagePart AddLibrary(PackagePart related, Stream content, Uri partUri, bool replace) => AddPart(related, content, partUri, RelationshipType.Library, null, replace);
        public PackagePart AddLibrary(PackagePart related, string file, Uri partUri, bool replace) => AddFile(related, file, partUri, RelationshipType.Library, null, replace);

        public PackagePart AddCAEXSchema(Stream content, Uri partUri) => AddPart(null, content, partUri, RelationshipType.CAEXSchema, null, true);
        public PackagePart AddCAEXSchema(string file, Uri partUri) => AddFile(null, file, partUri, RelationshipType.CAEXSchema, null, true);
        public PackagePart AddColladaSchema(Stream content, Uri partUri) => AddPart(null, content, partUri, RelationshipType.ColladaSchema, null, true);
        public PackagePart AddColladaSchema(string file, Uri partUri) => AddFile(null, file, partUri, RelationshipType.ColladaSchema, null, true);
        public PackagePart AddPLCopenXmlSchema(Stream content, Uri partUri) => AddPart(null, content, partUri, RelationshipType.PLCopenXmlSchema, null, true);
        public PackagePart AddPLCopenXmlSchema(string file, Uri partUri) => AddFile(null, file, partUri, RelationshipType.PLCopenXmlSchema, null, true);

        public PackagePart AddCollada(PackagePart related, Stream content, Uri partUri, bool replace) => AddPart(related, content, partUri, RelationshipType.Collada, null, replace);
        public PackagePart AddCollada(PackagePart related, string file, Uri partUri, bool replace) => AddFile(related, file, partUri, RelationshipType.Collada, null, replace);
        public PackagePart AddPLCopenXml(PackagePart related, Stream content, Uri partUri, bool replace) => AddPart(related, content, partUri, RelationshipType.PLCopenXml, null, replace);
        public PackagePart AddPLCopenXml(PackagePart related, string file, Uri partUri, bool replace) => AddFile(related, file, partUri, RelationshipType.PLCopenXml, null, replace);
        public PackagePart AddAnyContent(PackagePart related, Stream content, Uri partUri, string mimeType, bool replace) => AddPart(related, content, partUri, RelationshipType.AnyContent, mimeType, replace);
        public PackagePart AddAnyContent(PackagePart related, string file, Uri partUri, string mimeType, bool replace) => AddFile(related, file, partUri, RelationshipType.AnyContent, mimeType, replace);

        /// <summary>
        /// Moves the part to a new URI, keeping its content and content type and pointing the
        /// relationships to it (from the package, or from the related part) at the new URI.
        /// False when the new URI is taken.
        /// </summary>
        public bool RelinkPart(PackagePart part, PackagePart related, Uri newUri)
        {
            if (part == null || Package.PartExists(newUri)) return false;
            var source = (IEnumerable<PackageRelationship>)(related?.GetRelationships() ?? Package.GetRelationships());
            var links = source.Where(r => PackUriHelper.ResolvePartUri(r.SourceUri, r.TargetUri) == part.Uri).Select(r => (r.Id, r.RelationshipType)).ToList();
            var ownRelations = part.GetRelationships().Select(r => (Target: PackUriHelper.ResolvePartUri(r.SourceUri, r.TargetUri), r.RelationshipType)).ToList();
            var moved = Package.CreatePart(newUri, part.ContentType, CompressionMode);
            using (var from = part.GetStream(FileMode.Open, FileAccess.Read))
            using (var to = moved.GetStream(FileMode.Create, FileAccess.Write))
                from.CopyTo(to);
            foreach (var (target, type) in ownRelations)
                moved.CreateRelationship(target, TargetMode.Internal, type);
            Package.DeletePart(part.Uri);
            foreach (var (id, type) in links)
            {
                if (related == null)
                {
                    Package.DeleteRelationship(id);
                    Package.CreateRelationship(newUri, TargetMode.Internal, type);
                }
                else
                {
                    related.DeleteRelationship(id);
                    related.CreateRelationship(newUri, TargetMode.Internal, type);
                }
            }
            return true;
        }

        /// <summary>
        /// Writes every part to a file below the folder, at the path of its URI.
        /// </summary>
        public void ExtractAllFiles(string directory)
        {
            foreach (var part in Package.GetParts().Where(p => !p.Uri.OriginalString.EndsWith(".rels")))
            {
                var file = Path.Combine(directory, Uri.UnescapeDataString(part.Uri.OriginalString.TrimStart('/')).Replace('/', Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(file)!);
                using var from = part.GetStream(FileMode.Open, FileAccess.Read);
                using var to = File.Create(file);
                from.CopyTo(to);
            }
            ExtractionDirectory = directory;
        }

        /// <summary>
        /// Writes the changes to the container's file or stream.
        /// </summary>
        public void Save() => Package?.Flush();

        public void Close()
        {
            Package?.Close();
            Package = null;
        }

        public void Dispose()
        {
            Close();
            _stream?.Dispose();
        }
    }
}
