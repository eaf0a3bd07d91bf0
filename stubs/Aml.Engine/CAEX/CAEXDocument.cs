// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Aml.Engine.AmlObjects;
using Aml.Engine.Schema;
using Aml.Engine.Services;
using Aml.Engine.XML;
using Aml.Engine.CAEX.Commands;
using Aml.Engine.Xml.Extensions;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// A CAEX document (schema 2.15 or 3.0) held as an XDocument, with its CAEXFile root.
    /// </summary>
    public class CAEXDocument : IDocument, IAMLFile
    {
        public enum CAEXSchema
        {
            CAEX2_15,
            CAEX215 = CAEX2_15,
            CAEX3_0,
            CAEX30 = CAEX3_0,
            V3_0 = CAEX3_0,
        }

        /// <summary>
        /// The XML namespace of CAEX 3.0; CAEX 2.15 elements have none.
        /// </summary>
        public const string CAEX3Namespace = "http://www.dke.de/CAEX";

        private const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";

        private CAEXDocument(XDocument document)
        {
            XDocument = document;
            Schema = SchemaOf(document.Root);
            document.AddAnnotation(this);
            _stopObserving = CaexCommand.Observe(this);
        }

        private readonly Action _stopObserving;

        /// <summary>
        /// Stops reporting the changes of the document and forgets its undo history.
        /// </summary>
        public void Unload()
        {
            _stopObserving();
            UndoRedoService.Forget(this);
        }

        public void Dispose() => Unload();

        public XDocument XDocument { get; }

        public CAEXSchema Schema { get; }

        public string SchemaVersionString => SchemaToString(Schema);

        /// <summary>
        /// The file the document was loaded from or last saved to.
        /// </summary>
        public string FilePath { get; set; }

        public CAEXFileType CAEXFile => (CAEXFileType)XDocument.Root.CreateCAEXWrapper();

        public NamedElementSequence<InstanceHierarchyType> InstanceHierarchy => CAEXFile.InstanceHierarchy;

        public NamedElementSequence<InterfaceClassLibType> InterfaceClassLib => CAEXFile.InterfaceClassLib;

        public NamedElementSequence<RoleClassLibType> RoleClassLib => CAEXFile.RoleClassLib;

        public NamedElementSequence<SystemUnitClassLibType> SystemUnitClassLib => CAEXFile.SystemUnitClassLib;

        public NamedElementSequence<AttributeTypeLibType> AttributeTypeLib => CAEXFile.AttributeTypeLib;

        /// <summary>
        /// Whether the lookup service updates the references to renamed objects of the document.
        /// </summary>
        public bool SupportsAutoUpdate { get; set; }

        /// <summary>
        /// Whether the file holds a class library.
        /// </summary>
        public bool HasLibraries() => CAEXFile.Any();

        /// <summary>
        /// Validates the document against its CAEX schema; the errors are given with their line.
        /// </summary>
        public bool Validate(out List<string> errors)
        {
            var found = new List<string>();
            var text = SaveToString(true);
            var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema, Schemas = SchemaManager.SchemaSet };
            settings.ValidationEventHandler += (_, e) => found.Add($"Line {e.Exception?.LineNumber}, position {e.Exception?.LinePosition}: {e.Message}");
            using (var reader = XmlReader.Create(new StringReader(text), settings))
                while (reader.Read()) { }
            errors = found;
            return found.Count == 0;
        }

        /// <summary>
        /// Tells which child elements the schema of this document allows.
        /// </summary>
        public AMLSchemaManager SchemaManager => AMLSchemaManager.For(Schema);

        public static string SchemaToString(CAEXSchema schema) => schema == CAEXSchema.CAEX2_15 ? "2.15" : "3.0";

        /// <summary>
        /// The full name of a CAEX element or attribute in this document's namespace.
        /// </summary>
        public XName XName(string localName) => Namespace(Schema) + localName;

        public static XNamespace Namespace(CAEXSchema schema) => schema == CAEXSchema.CAEX3_0 ? CAEX3Namespace : XNamespace.None;

        internal static CAEXSchema SchemaOf(XElement element)
        {
            var root = element?.AncestorsAndSelf().Last();
            if (root == null) return CAEXSchema.CAEX3_0;
            if (root.Name.NamespaceName == CAEX3Namespace) return CAEXSchema.CAEX3_0;
            return root.Attribute("SchemaVersion")?.Value.StartsWith("3") == true ? CAEXSchema.CAEX3_0 : CAEXSchema.CAEX2_15;
        }

        /// <summary>
        /// The CAEX document that an element belongs to; a detached element made by a document
        /// keeps a note of it.
        /// </summary>
        public static CAEXDocument Document(XObject node)
        {
            if (node == null) return null;
            if (node.Document?.Annotation<CAEXDocument>() is { } document) return document;
            var root = node as XElement ?? node.Parent;
            return root?.AncestorsAndSelf().Select(e => e.Annotation<CAEXDocument>()).LastOrDefault(d => d != null);
        }

        /// <summary>
        /// A new document with an empty CAEXFile of the schema; a CAEX 3.0 file starts with the one
        /// source document information its schema asks for, which the caller fills in.
        /// </summary>
        public static CAEXDocument New_CAEXDocument(CAEXSchema schema = CAEXSchema.CAEX3_0)
        {
            XNamespace xsi = XsiNamespace;
            XElement root;
            if (schema == CAEXSchema.CAEX3_0)
            {
                XNamespace ns = CAEX3Namespace;
                root = new XElement(ns + "CAEXFile",
                    new XAttribute("SchemaVersion", "3.0"),
                    new XAttribute("FileName", string.Empty),
                    new XAttribute(XNamespace.Xmlns + "xsi", XsiNamespace),
                    new XAttribute(xsi + "schemaLocation", CAEX3Namespace + " CAEX_ClassModel_V.3.0.xsd"),
                    new XElement(ns + "SuperiorStandardVersion", "AutomationML 2.10"),
                    new XElement(ns + "SourceDocumentInformation",
                        new XAttribute("OriginName", "unspecified"),
                        new XAttribute("OriginID", Guid.NewGuid().ToString()),
                        new XAttribute("OriginVersion", "1.0.0"),
                        new XAttribute("LastWritingDateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Unspecified))));
            }
            else
            {
                root = new XElement("CAEXFile",
                    new XAttribute("FileName", string.Empty),
                    new XAttribute("SchemaVersion", "2.15"),
                    new XAttribute(XNamespace.Xmlns + "xsi", XsiNamespace),
                    new XAttribute(xsi + "noNamespaceSchemaLocation", "CAEX_ClassModel_V2.15.xsd"),
                    new XElement("AdditionalInformation", new XAttribute("AutomationMLVersion", "2.0")));
            }
            return new CAEXDocument(new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root));
        }

        /// <summary>
        /// Loads a CAEX document. With validate, a document that breaks the CAEX rules is refused.
        /// </summary>
        public static CAEXDocument LoadFromFile(string path, bool validate = false)
        {
            using var stream = File.OpenRead(path);
            var document = LoadFromStream(stream, validate);
            document.FilePath = path;
            return document;
        }

        public static CAEXDocument LoadFromStream(Stream stream, bool validate = false)
        {
            if (stream.CanSeek && stream.Position == stream.Length) stream.Position = 0;
            return Checked(new CAEXDocument(XDocument.Load(stream, LoadOptions.SetLineInfo)), validate);
        }

        public static async Task<CAEXDocument> LoadFromStreamAsync(Stream stream, bool validate = false, CancellationToken token = default)
        {
            if (stream.CanSeek && stream.Position == stream.Length) stream.Position = 0;
            return Checked(new CAEXDocument(await XDocument.LoadAsync(stream, LoadOptions.SetLineInfo, token)), validate);
        }

        public static CAEXDocument LoadFromString(string xml, bool validate = false)
            => Checked(new CAEXDocument(XDocument.Parse(xml, LoadOptions.SetLineInfo)), validate);

        private static CAEXDocument Checked(CAEXDocument document, bool validate)
        {
            if (document.XDocument.Root?.Name.LocalName != "CAEXFile")
                throw new XmlException("The document is not a CAEX document: its root element is not CAEXFile.");
            if (validate)
                System.Xml.Schema.Extensions.Validate(document.XDocument, document.SchemaManager.SchemaSet, (_, e) => throw new System.Xml.Schema.XmlSchemaValidationException(e.Message, e.Exception));
            return document;
        }

        public Stream SaveToStream(bool prettyPrint)
        {
            var stream = new MemoryStream();
            using (var writer = XmlWriter.Create(stream, WriterSettings(prettyPrint)))
                XDocument.Save(writer);
            stream.Position = 0;
            return stream;
        }

        public async Task<Stream> SaveToStreamAsync(bool prettyPrint, CancellationToken token = default)
        {
            var stream = new MemoryStream();
            var settings = WriterSettings(prettyPrint);
            settings.Async = true;
            await using (var writer = XmlWriter.Create(stream, settings))
                await XDocument.SaveAsync(writer, token);
            stream.Position = 0;
            return stream;
        }

        public void SaveToFile(string path, bool prettyPrint)
        {
            using (var writer = XmlWriter.Create(path, WriterSettings(prettyPrint)))
                XDocument.Save(writer);
            FilePath = path;
        }

        public async Task SaveToFileAsync(string path, bool prettyPrint, CancellationToken token = default)
        {
            var settings = WriterSettings(prettyPrint);
            settings.Async = true;
            await using (var stream = File.Create(path))
            await using (var writer = XmlWriter.Create(stream, settings))
                await XDocument.SaveAsync(writer, token);
        }

        public string SaveToString(bool prettyPrint)
        {
            using var reader = new StreamReader(SaveToStream(prettyPrint));
            return reader.ReadToEnd();
        }

        private static XmlWriterSettings WriterSettings(bool prettyPrint)
            => new() { Indent = prettyPrint, Encoding = new UTF8Encoding(false) };

        /// <summary>
        /// A new, detached CAEX element of this document's schema, by its tag name.
        /// </summary>
        public CAEXWrapper Create(string tagName)
        {
            var element = new XElement(XName(tagName));
            element.AddAnnotation(this);
            return element.CreateCAEXWrapper();
        }

        /// <summary>
        /// A new, detached CAEX element of the wrapper type.
        /// </summary>
        public T Create<T>() where T : CAEXWrapper
        {
            var element = new XElement(XName(CAEXWrapperFactory.TagName(typeof(T))));
            element.AddAnnotation(this);
            return CAEXWrapperFactory.Wrap<T>(element);
        }

        /// <summary>
        /// The CAEX object with the ID; with resolveExternal, documents referenced by the file are
        /// searched too.
        /// </summary>
        public CAEXObject FindByID(string id, bool resolveExternal = false)
            => ServiceLocator.QueryService.FindByID(this, id, resolveExternal) as CAEXObject;

        /// <summary>
        /// The CAEX object at the path; with resolveExternal, an alias in the path is followed into
        /// the referenced document.
        /// </summary>
        public CAEXObject FindByPath(string path, bool resolveExternal = false)
            => ServiceLocator.QueryService.FindByPath(this, path, resolveExternal) as CAEXObject;

        /// <summary>
        /// The external reference of the CAEXFile with the alias.
        /// </summary>
        public ExternalReferenceType ExternalReferenceFromAlias(string alias)
            => CAEXFile.ExternalReference.FirstOrDefault(e => e.Alias == alias);

        /// <summary>
        /// The references in this document that use the alias.
        /// </summary>
        public IEnumerable<ICAEXReference> ElementsWithAliasReference(string alias)
            => ServiceLocator.QueryService.ElementsWithAliasReference(CAEXFile, alias);

        /// <summary>
        /// The elements whose reference attribute points to distinct objects of type T: elements
        /// that reach the same object through different paths are given once.
        /// </summary>
        public IEnumerable<XElement> MakeDistinctPath<T>(IEnumerable<XElement> elements, string referenceAttributeName) where T : CAEXObject
        {
            var seen = new HashSet<string>();
            foreach (var element in elements)
            {
                var path = element.Attribute(referenceAttributeName)?.Value ?? string.Empty;
                var target = FindByPath(path, true) as T;
                if (seen.Add(target?.CAEXPath() ?? path)) yield return element;
            }
        }

        /// <summary>
        /// Gives an element of another CAEX document (or a new one) the namespace of this schema.
        /// </summary>
        internal static void AdoptNamespace(XElement element, XNamespace ns)
        {
            var old = element.Name.Namespace;
            if (old == ns) return;
            foreach (var e in element.DescendantsAndSelf().Where(e => e.Name.Namespace == old).ToList()) e.Name = ns + e.Name.LocalName;
        }
    }
}
