// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Aml.Engine.CAEX;

namespace Aml.Engine.Schema
{
    /// <summary>
    /// The structure of a CAEX schema: which child elements (in which order and how often) and
    /// which XML attributes each CAEX element has. It puts new children at their place, answers
    /// what may be added where, and gives the schema as XSD for validation.
    /// </summary>
    public abstract class AMLSchemaManager
    {
        private const int Unbounded = int.MaxValue;

        private static readonly (string Tag, int Max)[] Header =
            { ("Description", 1), ("Version", 1), ("Revision", Unbounded), ("Copyright", 1), ("AdditionalInformation", Unbounded), ("SourceObjectInformation", Unbounded) };

        private static readonly (string, int)[] SystemUnit =
            { ("Attribute", Unbounded), ("ExternalInterface", Unbounded), ("InternalElement", Unbounded), ("SupportedRoleClass", Unbounded), ("InternalLink", Unbounded), ("RoleRequirements", Unbounded), ("MappingObject", Unbounded), ("SystemUnitClass", Unbounded) };

        private static readonly (string, int)[] AttributeValue =
            { ("DefaultValue", 1), ("Value", 1), ("RefSemantic", Unbounded), ("Constraint", Unbounded), ("Attribute", Unbounded), ("AttributeType", Unbounded) };

        private static readonly string[] ObjectAttributes = { "Name", "ID", "ChangeMode" };

        /// <summary>
        /// Each CAEX element of both schemas: its children in order, with their most occurrences,
        /// and its XML attributes. CAEX 3.0 and CAEX 2.15 leave some of them out (see Excluded).
        /// </summary>
        private static readonly Dictionary<string, ((string Tag, int Max)[] Children, string[] Attributes)> Elements = new()
        {
            ["CAEXFile"] = (Header.Concat(new[] { ("SuperiorStandardVersion", Unbounded), ("SourceDocumentInformation", Unbounded), ("ExternalReference", Unbounded), ("InstanceHierarchy", Unbounded), ("InterfaceClassLib", Unbounded), ("RoleClassLib", Unbounded), ("SystemUnitClassLib", Unbounded), ("AttributeTypeLib", Unbounded) }).ToArray(),
                new[] { "FileName", "SchemaVersion", "ChangeMode" }),
            ["ExternalReference"] = (Header, new[] { "Path", "Alias", "ChangeMode" }),
            ["SourceDocumentInformation"] = (Array.Empty<(string, int)>(), new[] { "OriginName", "OriginID", "OriginVendor", "OriginVendorURL", "OriginVersion", "OriginRelease", "LastWritingDateTime", "OriginProjectTitle", "OriginProjectID", "OriginURL" }),
            ["SourceObjectInformation"] = (Array.Empty<(string, int)>(), new[] { "OriginID", "SourceObjID" }),
            ["Revision"] = (Header.Concat(new[] { ("RevisionDate", 1), ("OldVersion", 1), ("NewVersion", 1), ("AuthorName", 1), ("Comment", 1) }).ToArray(), new[] { "ChangeMode" }),
            ["InstanceHierarchy"] = (Header.Append(("InternalElement", Unbounded)).ToArray(), ObjectAttributes),
            ["InterfaceClassLib"] = (Header.Append(("InterfaceClass", Unbounded)).ToArray(), ObjectAttributes),
            ["RoleClassLib"] = (Header.Append(("RoleClass", Unbounded)).ToArray(), ObjectAttributes),
            ["SystemUnitClassLib"] = (Header.Append(("SystemUnitClass", Unbounded)).ToArray(), ObjectAttributes),
            ["AttributeTypeLib"] = (Header.Append(("AttributeType", Unbounded)).ToArray(), ObjectAttributes),
            ["InterfaceClass"] = (Header.Concat(new[] { ("Attribute", Unbounded), ("ExternalInterface", Unbounded), ("InterfaceClass", Unbounded) }).ToArray(), ObjectAttributes.Append("RefBaseClassPath").ToArray()),
            ["ExternalInterface"] = (Header.Concat(new[] { ("Attribute", Unbounded), ("ExternalInterface", Unbounded) }).ToArray(), ObjectAttributes.Append("RefBaseClassPath").ToArray()),
            ["RoleClass"] = (Header.Concat(new[] { ("Attribute", Unbounded), ("ExternalInterface", Unbounded), ("RoleClass", Unbounded) }).ToArray(), ObjectAttributes.Append("RefBaseClassPath").ToArray()),
            ["SystemUnitClass"] = (Header.Concat(SystemUnit).ToArray(), ObjectAttributes.Append("RefBaseClassPath").ToArray()),
            ["InternalElement"] = (Header.Concat(SystemUnit).ToArray(), ObjectAttributes.Append("RefBaseSystemUnitPath").ToArray()),
            ["RoleRequirements"] = (Header.Concat(new[] { ("Attribute", Unbounded), ("ExternalInterface", Unbounded) }).ToArray(), new[] { "RefBaseRoleClassPath", "ChangeMode" }),
            ["SupportedRoleClass"] = (Header.Append(("MappingObject", 1)).ToArray(), new[] { "RefRoleClassPath", "ChangeMode" }),
            ["InternalLink"] = (Header, ObjectAttributes.Concat(new[] { "RefPartnerSideA", "RefPartnerSideB" }).ToArray()),
            ["MappingObject"] = (Header.Concat(new[] { ("AttributeNameMapping", Unbounded), ("InterfaceNameMapping", Unbounded), ("InterfaceIDMapping", Unbounded) }).ToArray(), ObjectAttributes.Append("RefBaseRoleClassPath").ToArray()),
            ["AttributeNameMapping"] = (Header, new[] { "SystemUnitAttributeName", "RoleAttributeName", "ChangeMode" }),
            ["InterfaceNameMapping"] = (Header, new[] { "SystemUnitInterfaceName", "RoleInterfaceName", "ChangeMode" }),
            ["InterfaceIDMapping"] = (Header, new[] { "SystemUnitInterfaceID", "RoleInterfaceID", "ChangeMode" }),
            ["Attribute"] = (Header.Concat(AttributeValue).ToArray(), ObjectAttributes.Concat(new[] { "AttributeDataType", "Unit", "RefAttributeType" }).ToArray()),
            ["AttributeType"] = (Header.Concat(AttributeValue).ToArray(), ObjectAttributes.Concat(new[] { "AttributeDataType", "Unit", "RefAttributeType" }).ToArray()),
            ["RefSemantic"] = (Header, new[] { "CorrespondingAttributePath", "ChangeMode" }),
            ["Constraint"] = (Header.Concat(new[] { ("OrdinalScaledType", 1), ("NominalScaledType", 1), ("UnknownType", 1) }).ToArray(), ObjectAttributes),
            ["OrdinalScaledType"] = (new[] { ("RequiredMaxValue", 1), ("RequiredValue", 1), ("RequiredMinValue", 1) }, Array.Empty<string>()),
            ["NominalScaledType"] = (new[] { ("RequiredValue", Unbounded) }, Array.Empty<string>()),
            ["UnknownType"] = (new[] { ("Requirements", 1) }, Array.Empty<string>()),
        };

        /// <summary>
        /// The children and attributes a schema does not have: (parent tag or "*", child tag).
        /// </summary>
        protected abstract (string Parent, string Child)[] Excluded { get; }

        /// <summary>
        /// The most children with the tag that the schema allows, where it allows fewer than the
        /// other schema: (parent tag, child tag, most).
        /// </summary>
        protected virtual (string Parent, string Child, int Max)[] Limits => Array.Empty<(string, string, int)>();

        public abstract XNamespace Namespace { get; }

        /// <summary>
        /// The XSD file name of the schema.
        /// </summary>
        public abstract string SchemaFileName { get; }

        public static AMLSchemaManager For(CAEXDocument.CAEXSchema schema)
            => schema == CAEXDocument.CAEXSchema.CAEX2_15 ? AMLSchemaManager2_15.Instance : AMLSchemaManager3_0.Instance;

        private bool IsExcluded(string parent, string child) => Excluded.Any(e => (e.Parent == parent || e.Parent == "*") && e.Child == child);

        /// <summary>
        /// The child tags that the schema allows below an element with the tag, in their order.
        /// </summary>
        public IEnumerable<string> ChildTags(string parentTag)
            => Elements.TryGetValue(parentTag, out var element) ? element.Children.Select(c => c.Tag).Where(c => !IsExcluded(parentTag, c)) : Enumerable.Empty<string>();

        /// <summary>
        /// The child elements an element may have (only the CAEX objects among them when
        /// onlyCAEXObjects is set). The parent's name is given for the element's place.
        /// </summary>
        public IEnumerable<XName> ChildElementNames(XName parentName, XName elementName, bool onlyCAEXObjects)
            => ChildTags(elementName.LocalName).Where(c => !onlyCAEXObjects || CAEXWrapperFactory.IsCAEXTag(c)).Select(c => elementName.Namespace + c);

        /// <summary>
        /// Whether an element with the tag may be a child of the element.
        /// </summary>
        public bool IsParent(XElement element, string childTag) => ChildTags(element.Name.LocalName).Contains(childTag);

        /// <summary>
        /// How many children with the tag an element may have (0 when none).
        /// </summary>
        public int MaxOccurence(string parentTag, string childTag)
        {
            if (!ChildTags(parentTag).Contains(childTag)) return 0;
            var limit = Limits.FirstOrDefault(l => l.Parent == parentTag && l.Child == childTag);
            return limit.Parent != null ? limit.Max : Elements[parentTag].Children.First(c => c.Tag == childTag).Max;
        }

        /// <summary>
        /// Whether one more child with the tag may be added to the element.
        /// </summary>
        public bool CanAddNew(XElement element, string childTag)
            => element != null && element.Elements(element.Name.Namespace + childTag).Count() < MaxOccurence(element.Name.LocalName, childTag);

        /// <summary>
        /// The schema as XSD text.
        /// </summary>
        public string SchemaText
        {
            get
            {
                var xs = new StringBuilder();
                var target = Namespace == XNamespace.None ? "" : $" targetNamespace=\"{Namespace}\" xmlns=\"{Namespace}\"";
                xs.AppendLine($"<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"{target} elementFormDefault=\"qualified\" attributeFormDefault=\"unqualified\">");
                xs.AppendLine("  <xs:element name=\"CAEXFile\" type=\"CAEXFile\"/>");
                foreach (var (tag, (children, attributes)) in Elements.Where(e => !IsExcluded("*", e.Key)))
                {
                    xs.AppendLine($"  <xs:complexType name=\"{tag}\">");
                    xs.AppendLine("    <xs:sequence>");
                    foreach (var child in ChildTags(tag))
                    {
                        var max = MaxOccurence(tag, child);
                        var type = Elements.ContainsKey(child) ? child : "xs:anyType";
                        xs.AppendLine($"      <xs:element name=\"{child}\" type=\"{type}\" minOccurs=\"0\" maxOccurs=\"{(max == Unbounded ? "unbounded" : max.ToString())}\"/>");
                    }
                    xs.AppendLine("    </xs:sequence>");
                    foreach (var attribute in attributes.Where(a => !IsExcluded(tag, "@" + a)))
                        xs.AppendLine($"    <xs:attribute name=\"{attribute}\" type=\"xs:string\"{(attribute is "FileName" or "SchemaVersion" ? " use=\"required\"" : "")}/>");
                    xs.AppendLine("  </xs:complexType>");
                }
                xs.AppendLine("</xs:schema>");
                return xs.ToString();
            }
        }

        /// <summary>
        /// The schema, compiled, for validating readers.
        /// </summary>
        public XmlSchemaSet SchemaSet
        {
            get
            {
                var set = new XmlSchemaSet();
                using var reader = XmlReader.Create(new StringReader(SchemaText));
                set.Add(XmlSchema.Read(reader, null));
                set.Compile();
                return set;
            }
        }

        /// <summary>
        /// Writes the schema's XSD file into the folder (or, given a file, beside it) and returns
        /// the file's path.
        /// </summary>
        protected string WriteSchema(string path)
        {
            var folder = Directory.Exists(path) ? path : Path.GetDirectoryName(Path.GetFullPath(path));
            var file = Path.Combine(folder, SchemaFileName);
            File.WriteAllText(file, SchemaText, new UTF8Encoding(false));
            return file;
        }

        /// <summary>
        /// The child tags of an element in either schema, in their order.
        /// </summary>
        internal static List<string> AnyChildTags(string parentTag)
            => Elements.TryGetValue(parentTag, out var element) ? element.Children.Select(c => c.Tag).ToList() : new List<string>();

        internal static bool IsHeader(string tag) => Header.Any(h => h.Tag == tag);

        /// <summary>
        /// Adds the child after the last sibling that comes before it or has its tag (before the
        /// first sibling with its tag when asFirst is set).
        /// </summary>
        internal static void AddChild(XElement parent, XElement child, bool asFirst = false)
        {
            var tags = AnyChildTags(parent.Name.LocalName);
            if (tags.Count == 0)
            {
                parent.Add(child);
                return;
            }
            int Rank(XElement e)
            {
                int rank = tags.IndexOf(e.Name.LocalName);
                return rank < 0 ? tags.Count : rank;
            }
            int childRank = Rank(child);
            XElement after = null;
            foreach (var sibling in parent.Elements())
            {
                int siblingRank = Rank(sibling);
                if (siblingRank < childRank || (siblingRank == childRank && !asFirst)) after = sibling;
                else break;
            }
            if (after != null) after.AddAfterSelf(child);
            else parent.AddFirst(child);
        }
    }

    /// <summary>
    /// CAEX 2.15: no namespace, no attribute type libraries and source information; mapping
    /// objects below supported role classes; one role requirement per internal element.
    /// </summary>
    public sealed class AMLSchemaManager2_15 : AMLSchemaManager
    {
        public static AMLSchemaManager2_15 Instance { get; } = new();

        protected override (string, string)[] Excluded { get; } =
        {
            ("*", "AttributeTypeLib"), ("*", "AttributeType"), ("*", "SuperiorStandardVersion"), ("*", "SourceDocumentInformation"), ("*", "SourceObjectInformation"),
            ("*", "InterfaceIDMapping"), ("InterfaceClass", "ExternalInterface"), ("ExternalInterface", "ExternalInterface"), ("InternalElement", "MappingObject"),
            ("SystemUnitClass", "MappingObject"), ("SystemUnitClass", "RoleRequirements"), ("Attribute", "@RefAttributeType"), ("Attribute", "@ID"), ("InternalLink", "@ID"),
            ("MappingObject", "@Name"), ("MappingObject", "@ID"), ("MappingObject", "@RefBaseRoleClassPath"), ("Constraint", "@ID"),
        };

        protected override (string, string, int)[] Limits { get; } = { ("InternalElement", "RoleRequirements", 1) };

        public override XNamespace Namespace => XNamespace.None;

        public override string SchemaFileName => "CAEX_ClassModel_V2.15.xsd";

        public static string ExtractSchemaToFile(string path) => Instance.WriteSchema(path);
    }

    /// <summary>
    /// CAEX 3.0: the CAEX namespace, attribute type libraries, source information, nested
    /// interfaces, and mapping objects below internal elements.
    /// </summary>
    public sealed class AMLSchemaManager3_0 : AMLSchemaManager
    {
        public static AMLSchemaManager3_0 Instance { get; } = new();

        /// <summary>
        /// Whether editing is limited to what CAEX 2.15 documents can hold as well.
        /// </summary>
        public static bool IsRestrictedAccess { get; set; }

        protected override (string, string)[] Excluded { get; } =
        {
            ("SupportedRoleClass", "MappingObject"), ("SystemUnitClass", "MappingObject"), ("SystemUnitClass", "RoleRequirements"), ("Constraint", "@ID"),
        };

        public override XNamespace Namespace => CAEXDocument.CAEX3Namespace;

        public override string SchemaFileName => "CAEX_ClassModel_V.3.0.xsd";

        public static string ExtractSchemaToFile(string path) => Instance.WriteSchema(path);
    }
}
