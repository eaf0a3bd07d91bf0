// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;
using Aml.Engine.CAEX;

namespace Aml.Engine.AmlObjects
{
    /// <summary>
    /// What a tool writes about itself into a document: in CAEX 2.15 a WriterHeader in the
    /// AdditionalInformation of the file, in CAEX 3.0 a SourceDocumentInformation.
    /// </summary>
    public class MetaInformation
    {
        public string WriterName { get; set; }
        public string WriterID { get; set; }
        public string WriterVendor { get; set; }
        public string WriterVendorURL { get; set; }
        public string WriterVersion { get; set; }
        public string WriterRelease { get; set; }
        public string LastWritingDateTime { get; set; }
        public string WriterProjectTitle { get; set; }
        public string WriterProjectID { get; set; }
    }

    /// <summary>
    /// The version of a document (a standard or recommendation) that a file follows.
    /// </summary>
    public class DocumentVersionInformation
    {
        public string DocumentIdentifier { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// The AutomationML content of a CAEXFile: its AutomationML version, the writer headers and
    /// the document versions, kept in AdditionalInformation (CAEX 2.15) or in
    /// SuperiorStandardVersion and SourceDocumentInformation (CAEX 3.0).
    /// </summary>
    public class AMLFile
    {
        private static readonly (string Writer, string Origin)[] Fields =
        {
            ("WriterName", "OriginName"), ("WriterID", "OriginID"), ("WriterVendor", "OriginVendor"), ("WriterVendorURL", "OriginVendorURL"),
            ("WriterVersion", "OriginVersion"), ("WriterRelease", "OriginRelease"), ("LastWritingDateTime", "LastWritingDateTime"),
            ("WriterProjectTitle", "OriginProjectTitle"), ("WriterProjectID", "OriginProjectID"),
        };

        private readonly XElement _file;

        public AMLFile(XElement caexFile) => _file = caexFile;

        private bool IsCAEX3 => CAEXDocument.SchemaOf(_file) == CAEXDocument.CAEXSchema.CAEX3_0;

        private XName N(string name) => _file.Name.Namespace + name;

        /// <summary>
        /// The AutomationML version: the AutomationMLVersion of an AdditionalInformation, or the
        /// number of an "AutomationML x" SuperiorStandardVersion.
        /// </summary>
        public string AutomationMLVersion
        {
            get
            {
                var fromAdditional = _file.Elements(N("AdditionalInformation")).Select(e => e.Attribute("AutomationMLVersion")?.Value).FirstOrDefault(v => v != null);
                if (fromAdditional != null) return fromAdditional;
                var superior = _file.Elements(N("SuperiorStandardVersion")).Select(e => e.Value.Trim()).FirstOrDefault(v => v.StartsWith("AutomationML", StringComparison.OrdinalIgnoreCase));
                return superior?.Substring("AutomationML".Length).Trim();
            }
        }

        /// <summary>
        /// Whether an AdditionalInformation holds something other than what this class manages
        /// (version, writer header, document versions).
        /// </summary>
        public bool IsGenericAdditionalInformation(XElement element)
            => element.Attribute("AutomationMLVersion") == null && element.Element(N("WriterHeader")) == null && element.Attribute("DocumentVersions") == null;

        public ValueSequence<MetaInformation> WriterHeader
            => IsCAEX3
                ? new ValueSequence<MetaInformation>(_file, "SourceDocumentInformation", null, ReadOrigin, WriteOrigin)
                : new ValueSequence<MetaInformation>(_file, "AdditionalInformation", e => e.Element(N("WriterHeader")) != null, ReadWriter, WriteWriter);

        public ValueSequence<DocumentVersionInformation> DocumentVersion
            => new(_file, "AdditionalInformation", e => e.Attribute("DocumentVersions") != null, ReadVersion, WriteVersion);

        private static MetaInformation ReadOrigin(XElement e)
        {
            var meta = new MetaInformation();
            foreach (var (writer, origin) in Fields) typeof(MetaInformation).GetProperty(writer)!.SetValue(meta, e.Attribute(origin)?.Value);
            return meta;
        }

        private static void WriteOrigin(XElement e, MetaInformation meta)
        {
            foreach (var (writer, origin) in Fields) e.SetAttributeValue(origin, (string)typeof(MetaInformation).GetProperty(writer)!.GetValue(meta));
        }

        private MetaInformation ReadWriter(XElement e)
        {
            var header = e.Element(N("WriterHeader"));
            var meta = new MetaInformation();
            foreach (var (writer, _) in Fields) typeof(MetaInformation).GetProperty(writer)!.SetValue(meta, header?.Element(N(writer))?.Value);
            return meta;
        }

        private void WriteWriter(XElement e, MetaInformation meta)
        {
            var header = e.Element(N("WriterHeader"));
            if (header == null) e.Add(header = new XElement(N("WriterHeader")));
            foreach (var (writer, _) in Fields)
            {
                var value = (string)typeof(MetaInformation).GetProperty(writer)!.GetValue(meta);
                var field = header.Element(N(writer));
                if (value == null) field?.Remove();
                else if (field == null) header.Add(new XElement(N(writer), value));
                else if (field.Value != value) field.Value = value;
            }
        }

        private DocumentVersionInformation ReadVersion(XElement e)
        {
            var document = e.Element(N("Document"));
            return new DocumentVersionInformation { DocumentIdentifier = document?.Attribute("DocumentIdentifier")?.Value, Version = document?.Attribute("Version")?.Value };
        }

        private void WriteVersion(XElement e, DocumentVersionInformation version)
        {
            e.SetAttributeValue("DocumentVersions", "Recommendations");
            var document = e.Element(N("Document"));
            if (document == null) e.Add(document = new XElement(N("Document")));
            document.SetAttributeValue("DocumentIdentifier", version?.DocumentIdentifier ?? string.Empty);
            document.SetAttributeValue("Version", version?.Version ?? string.Empty);
        }

        /// <summary>
        /// The writer headers (CAEX 2.15) or source document informations (CAEX 3.0) of the file.
        /// </summary>
        public IEnumerable<MetaInformation> GetMetaInformation() => WriterHeader.ElementAndValues.Where(e => e.Node.HasElements || e.Node.HasAttributes).Select(e => e.Value).ToList();

        public MetaInformation GetMetaInformation(string writerId) => GetMetaInformation().FirstOrDefault(m => m.WriterID == writerId);

        /// <summary>
        /// Writes the meta information: over the one with its writer ID, or as a new one.
        /// </summary>
        public void SetMetaInformation(MetaInformation meta)
        {
            var sequence = WriterHeader;
            var existing = sequence.ElementAndValues.FirstOrDefault(e => e.Value.WriterID == meta.WriterID).Node;
            if (existing != null) sequence.ValueConverter.SetElementValue(existing, meta);
            else sequence.Append(meta);
        }

        public void SetMetaInformation(string name, string id, string vendor, string vendorURL, string version, string release, string lastWritingDateTime, string projectTitle, string projectID)
            => SetMetaInformation(new MetaInformation
            {
                WriterName = name, WriterID = id, WriterVendor = vendor, WriterVendorURL = vendorURL, WriterVersion = version, WriterRelease = release,
                LastWritingDateTime = lastWritingDateTime, WriterProjectTitle = projectTitle, WriterProjectID = projectID,
            });

        /// <summary>
        /// Removes the meta information with the writer ID.
        /// </summary>
        public void DeleteMetaInformation(string writerId)
        {
            var sequence = WriterHeader;
            foreach (var (node, _) in sequence.ElementAndValues.Where(e => e.Value.WriterID == writerId).ToList()) node.Remove();
        }
    }
}
