// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves.
using System.Xml.Linq;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// The root element of a CAEX document.
    /// </summary>
    public partial class CAEXFileType : CAEXBasicObject
    {
        public CAEXFileType(XElement node) : base(node)
        {
        }

        public string FileName
        {
            get => GetXAttributeValue("FileName");
            set => SetXAttributeValue("FileName", value);
        }

        public string SchemaVersion => GetXAttributeValue("SchemaVersion");

        /// <summary>
        /// The versions of the superior standards (CAEX 3.0), such as "AutomationML 2.10".
        /// </summary>
        public IEnumerable<string> SuperiorStandardVersion => Node.Elements(XName("SuperiorStandardVersion")).Select(e => e.Value);

        public CAEXSequence<SourceDocumentInformationType> SourceDocumentInformation => new(this, "SourceDocumentInformation");

        public CAEXSequence<ExternalReferenceType> ExternalReference => new(this, "ExternalReference");

        public NamedElementSequence<InstanceHierarchyType> InstanceHierarchy => new(this, "InstanceHierarchy");

        public NamedElementSequence<InterfaceClassLibType> InterfaceClassLib => new(this, "InterfaceClassLib");

        public NamedElementSequence<RoleClassLibType> RoleClassLib => new(this, "RoleClassLib");

        public NamedElementSequence<SystemUnitClassLibType> SystemUnitClassLib => new(this, "SystemUnitClassLib");

        public NamedElementSequence<AttributeTypeLibType> AttributeTypeLib => new(this, "AttributeTypeLib");
    }

    /// <summary>
    /// A reference to another CAEX document under an alias.
    /// </summary>
    public partial class ExternalReferenceType : CAEXBasicObject
    {
        public ExternalReferenceType(XElement node) : base(node)
        {
        }

        public string Path
        {
            get => GetXAttributeValue("Path");
            set => SetXAttributeValue("Path", value);
        }

        public string Alias
        {
            get => GetXAttributeValue("Alias");
            set => SetXAttributeValue("Alias", value);
        }
    }

    /// <summary>
    /// Where a CAEX 3.0 document comes from: the writing tool and project.
    /// </summary>
    public partial class SourceDocumentInformationType : CAEXWrapper
    {
        public SourceDocumentInformationType(XElement node) : base(node)
        {
        }

        public string OriginName { get => GetXAttributeValue("OriginName"); set => SetXAttributeValue("OriginName", value); }
        public string OriginID { get => GetXAttributeValue("OriginID"); set => SetXAttributeValue("OriginID", value); }
        public string OriginVersion { get => GetXAttributeValue("OriginVersion"); set => SetXAttributeValue("OriginVersion", value); }
        public string OriginRelease { get => GetXAttributeValue("OriginRelease"); set => SetXAttributeValue("OriginRelease", value); }
        public string OriginVendor { get => GetXAttributeValue("OriginVendor"); set => SetXAttributeValue("OriginVendor", value); }
        public string OriginVendorURL { get => GetXAttributeValue("OriginVendorURL"); set => SetXAttributeValue("OriginVendorURL", value); }
        public string OriginURL { get => GetXAttributeValue("OriginURL"); set => SetXAttributeValue("OriginURL", value); }
        public string OriginProjectTitle { get => GetXAttributeValue("OriginProjectTitle"); set => SetXAttributeValue("OriginProjectTitle", value); }
        public string OriginProjectID { get => GetXAttributeValue("OriginProjectID"); set => SetXAttributeValue("OriginProjectID", value); }

        public DateTime LastWritingDateTime
        {
            get => DateTime.TryParse(GetXAttributeValue("LastWritingDateTime"), null, System.Globalization.DateTimeStyles.RoundtripKind, out var date) ? date : DateTime.MinValue;
            set => SetXAttributeValue("LastWritingDateTime", System.Xml.XmlConvert.ToString(value, System.Xml.XmlDateTimeSerializationMode.RoundtripKind));
        }
    }

    /// <summary>
    /// Where a CAEX 3.0 object comes from.
    /// </summary>
    public partial class SourceObjectInformationType : CAEXWrapper
    {
        public SourceObjectInformationType(XElement node) : base(node)
        {
        }

        public string OriginID { get => GetXAttributeValue("OriginID"); set => SetXAttributeValue("OriginID", value); }
        public string SourceObjID { get => GetXAttributeValue("SourceObjID"); set => SetXAttributeValue("SourceObjID", value); }
    }

    /// <summary>
    /// A revision note of a CAEX object: date, old and new version, author and comment.
    /// </summary>
    public partial class RevisionType : CAEXBasicObject
    {
        public RevisionType(XElement node) : base(node)
        {
        }

        public DateTime RevisionDate
        {
            get => DateTime.TryParse(ChildValue("RevisionDate"), null, System.Globalization.DateTimeStyles.RoundtripKind, out var date) ? date : DateTime.MinValue;
            set => SetChildValue("RevisionDate", System.Xml.XmlConvert.ToString(value, System.Xml.XmlDateTimeSerializationMode.RoundtripKind));
        }

        public string OldVersion { get => ChildValue("OldVersion"); set => SetChildValue("OldVersion", value); }
        public string NewVersion { get => ChildValue("NewVersion"); set => SetChildValue("NewVersion", value); }
        public string AuthorName { get => ChildValue("AuthorName"); set => SetChildValue("AuthorName", value); }
        public string Comment { get => ChildValue("Comment"); set => SetChildValue("Comment", value); }
    }
}
