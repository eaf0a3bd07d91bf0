// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.Xml.Extensions;

namespace Aml.Engine.Services
{
    /// <summary>
    /// Checks the names and IDs that an editor gives CAEX objects.
    /// </summary>
    public interface IValidator
    {
        /// <summary>
        /// Whether the name is valid for the object; if not, why.
        /// </summary>
        (bool, string) NameValidation(CAEXBasicObject caexObject, string name);

        (bool, string) IDValidation(CAEXObject caexObject, string id);
    }

    /// <summary>
    /// The kinds of problems the validator finds.
    /// </summary>
    public enum ValidationKind
    {
        ID,
        IDReference,
        ClassPath,
        PathReference,
        AliasReference,
        NameReference,
        Name,
        Cardinality,
        MetaData,
        ExternalReference,
    }

    /// <summary>
    /// The state of a validation result: an error, a warning, or repaired.
    /// </summary>
    public enum ValidationResult
    {
        Invalid,
        Warning,
        Repaired,
    }

    /// <summary>
    /// The repairs that a validation result offers.
    /// </summary>
    [Flags]
    public enum RepairOptions
    {
        None = 0,
        AssignNewID = 1,
        RemoveReference = 2,
        AddMetaInformation = 4,
        RemoveElement = 8,
    }

    /// <summary>
    /// A problem the validator found in an element, with the repairs it offers.
    /// </summary>
    public class ValidationElement : IEquatable<ValidationElement>
    {
        public ValidationElement(ValidationKind kind, XElement element, string information, string longDescription, RepairOptions repairs, string attributeName = null)
        {
            Kind = kind;
            Element = element;
            ValidationInformation = information;
            LongDescription = longDescription;
            AvailableRepairOptions = repairs;
            AttributeName = attributeName;
        }

        public ValidationKind Kind { get; }

        /// <summary>
        /// The element with the problem.
        /// </summary>
        public XElement Element { get; }

        /// <summary>
        /// The XML attribute with the problem, if any.
        /// </summary>
        public string AttributeName { get; }

        public string ValidationInformation { get; }

        public string LongDescription { get; }

        public RepairOptions AvailableRepairOptions { get; private set; }

        public bool IsRepaired { get; private set; }

        /// <summary>
        /// Repaired once repaired; a warning when the information says so; else invalid.
        /// </summary>
        public ValidationResult Result => IsRepaired ? ValidationResult.Repaired
            : ValidationInformation?.Contains("warning") == true ? ValidationResult.Warning : ValidationResult.Invalid;

        /// <summary>
        /// Makes the repair (one of the available ones). False when it is not available.
        /// </summary>
        public bool Repair(RepairOptions option)
        {
            if (IsRepaired || option == RepairOptions.None || (AvailableRepairOptions & option) != option) return false;
            switch (option)
            {
                case RepairOptions.AssignNewID:
                    Element.SetAttributeValue("ID", CAEX.CAEXObject.NewGUID);
                    break;
                case RepairOptions.RemoveReference:
                    if (AttributeName != null) Element.Attribute(AttributeName)?.Remove();
                    else Element.Remove();
                    break;
                case RepairOptions.AddMetaInformation:
                    new AMLFile(Element).SetMetaInformation("unknown", CAEX.CAEXObject.NewGUID, "unknown", "unknown", "1.0.0", "1.0.0",
                        System.Xml.XmlConvert.ToString(DateTime.Now, System.Xml.XmlDateTimeSerializationMode.Unspecified), "unknown", "unknown");
                    break;
                case RepairOptions.RemoveElement:
                    Element.Remove();
                    break;
                default:
                    return false;
            }
            IsRepaired = true;
            AvailableRepairOptions = RepairOptions.None;
            return true;
        }

        public bool Equals(ValidationElement other) => other != null && other.Kind == Kind && other.Element == Element && other.ValidationInformation == ValidationInformation;

        public override bool Equals(object obj) => Equals(obj as ValidationElement);

        public override int GetHashCode() => HashCode.Combine(Kind, Element, ValidationInformation);

        public override string ToString() => ValidationInformation;
    }

    /// <summary>
    /// The validation results of one kind.
    /// </summary>
    public static class ValidationResults
    {
        private static IEnumerable<ValidationElement> Of(IEnumerable<ValidationElement> results, ValidationKind kind) => results.Where(r => r?.Kind == kind);

        public static IEnumerable<ValidationElement> IDValidationResults(IEnumerable<ValidationElement> results) => Of(results, ValidationKind.ID);
        public static IEnumerable<ValidationElement> IDReferenceValidationResults(IEnumerable<ValidationElement> results) => Of(results, ValidationKind.IDReference);
        public static IEnumerable<ValidationElement> ClassPathValidationResults(IEnumerable<ValidationElement> results) => Of(results, ValidationKind.ClassPath);
        public static IEnumerable<ValidationElement> PathReferenceValidationResults(IEnumerable<ValidationElement> results) => Of(results, ValidationKind.PathReference);
        public static IEnumerable<ValidationElement> AliasReferenceValidationResults(IEnumerable<ValidationElement> results) => Of(results, ValidationKind.AliasReference);
        public static IEnumerable<ValidationElement> NameReferenceValidationResults(IEnumerable<ValidationElement> results) => Of(results, ValidationKind.NameReference);
        public static IEnumerable<ValidationElement> NameValidationResults(IEnumerable<ValidationElement> results) => Of(results, ValidationKind.Name);
        public static IEnumerable<ValidationElement> CardinalityValidationResults(IEnumerable<ValidationElement> results) => Of(results, ValidationKind.Cardinality);
        public static IEnumerable<ValidationElement> MetaDataValidationResults(IEnumerable<ValidationElement> results) => Of(results, ValidationKind.MetaData);
        public static IEnumerable<ValidationElement> ExternalReferenceValidationResults(IEnumerable<ValidationElement> results) => Of(results, ValidationKind.ExternalReference);
    }

    /// <summary>
    /// Validates CAEX documents against the rules of CAEX: unique and present IDs, references
    /// (by ID, class path, version path, alias and mapped name) that resolve, unique names,
    /// the schema's cardinalities, the writer's meta information, and reachable external files.
    /// </summary>
    public class ValidatorService : IValidator
    {
        public static ValidatorService Register()
        {
            var service = new ValidatorService();
            ServiceLocator.Register<IValidator>(service);
            return service;
        }

        /// <summary>
        /// Makes the first repair the result offers. False when it offers none.
        /// </summary>
        public bool Repair(ValidationElement result)
        {
            if (result == null) return false;
            var option = Enum.GetValues<RepairOptions>().FirstOrDefault(o => o != RepairOptions.None && (result.AvailableRepairOptions & o) == o);
            return result.Repair(option);
        }

        public (bool, string) NameValidation(CAEXBasicObject caexObject, string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return (false, "A name is required.");
            if (caexObject?.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15 && name.Contains(CAEXPathBuilder.ObjectSeparator))
                return (false, $"A name of CAEX 2.15 shall not contain '{CAEXPathBuilder.ObjectSeparator}'.");
            var siblings = caexObject?.Node.Parent?.Elements(caexObject.Node.Name).Where(e => e != caexObject.Node);
            if (siblings != null && siblings.Any(e => e.Attribute("Name")?.Value == name && e.Attribute("ChangeMode")?.Value != "delete"))
                return (false, $"The name '{name}' is already used by another {caexObject.TagName} of the same parent.");
            return (true, string.Empty);
        }

        public (bool, string) IDValidation(CAEXObject caexObject, string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return (false, "An ID is required.");
            var root = caexObject?.Node.Document?.Root;
            if (root != null && root.Descendants().Any(e => e != caexObject.Node && e.Attribute("ID")?.Value == id))
                return (false, $"The ID '{id}' is already used by another object of the document.");
            return (true, string.Empty);
        }

        /// <summary>
        /// The full path of a file reference of the document: a relative path is taken from the
        /// document's folder, and a file URI becomes a local path.
        /// </summary>
        public static string NormalizeFilePath(string path, CAEXFileType caexFile)
        {
            if (string.IsNullOrEmpty(path)) return path;
            if (Uri.TryCreate(path, UriKind.Absolute, out var uri))
                return uri.IsFile ? uri.LocalPath : path;
            var folder = Path.GetDirectoryName(caexFile?.CAEXDocument?.FilePath ?? string.Empty);
            var local = Uri.UnescapeDataString(path).Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
            return string.IsNullOrEmpty(folder) ? Path.GetFullPath(local) : Path.GetFullPath(Path.Combine(folder, local));
        }

        /// <summary>
        /// All problems of the document; internal elements and interfaces of system unit classes
        /// must have IDs too.
        /// </summary>
        public IEnumerable<ValidationElement> ValidateAll(CAEXDocument document, AutomationMLContainer container, bool showDescriptions)
            => Validate(document, container, showDescriptions, true);

        /// <summary>
        /// All problems of the document, but IDs are only required in instance hierarchies.
        /// </summary>
        public IEnumerable<ValidationElement> ValidateAllWithoutStrictID(CAEXDocument document, AutomationMLContainer container, bool showDescriptions)
            => Validate(document, container, showDescriptions, false);

        private IEnumerable<ValidationElement> Validate(CAEXDocument document, AutomationMLContainer container, bool showDescriptions, bool strictID)
        {
            var results = new List<ValidationElement>();
            if (document?.XDocument.Root is not { } root) return results;
            void Add(ValidationKind kind, XElement element, string text, string description, RepairOptions repairs, string attribute = null)
                => results.Add(new ValidationElement(kind, element, text, showDescriptions ? description : string.Empty, repairs, attribute));
            string Path(XElement e) => CAEXPathBuilder.BuildPath(e, document.Schema);

            // IDs
            var byId = root.Descendants().Where(e => e.Attribute("ID") != null).GroupBy(e => e.Attribute("ID").Value);
            foreach (var group in byId.Where(g => g.Count() > 1))
                foreach (var element in group.Skip(1))
                    Add(ValidationKind.ID, element, $"{element.Name.LocalName} '{Path(element)}' has the ID '{group.Key}' of another object.", "IDs shall be unique within a document.", RepairOptions.AssignNewID);
            foreach (var element in root.Descendants().Where(e => e.Name.LocalName is "InternalElement" or "ExternalInterface" && e.Attribute("ID") == null))
            {
                bool inClass = element.Ancestors().Any(a => a.Name.LocalName is "SystemUnitClassLib" or "InterfaceClassLib" or "RoleClassLib");
                if (strictID || !inClass)
                    Add(ValidationKind.ID, element, $"{element.Name.LocalName} '{Path(element)}' has no ID.", "Internal elements and interfaces shall have an ID.", RepairOptions.AssignNewID);
            }

            // references
            var ids = new HashSet<string>(byId.Select(g => g.Key));
            var aliases = new HashSet<string>(document.CAEXFile.ExternalReference.Select(e => e.Alias).Where(a => !string.IsNullOrEmpty(a)));
            foreach (var reference in CAEXReference.All(root))
            {
                var value = reference.ReferenceAttributeValue;
                if (string.IsNullOrEmpty(value)) continue;
                var name = reference.ReferenceAttributeName;
                var element = reference.Element;
                if (CAEXReference.InternalLinkAttributes.Contains(name))
                {
                    var link = element.CreateCAEXWrapper() as InternalLinkType;
                    var partner = name == "RefPartnerSideA" ? link?.AInterface : link?.BInterface;
                    if (partner == null)
                        Add(ValidationKind.IDReference, element, $"InternalLink '{Path(element)}': {name} '{value}' names no interface.", "The partners of internal links shall name existing interfaces.", RepairOptions.RemoveElement);
                }
                else if (reference.Alias is { } alias)
                {
                    if (!aliases.Contains(alias))
                        Add(ValidationKind.AliasReference, element, $"{element.Name.LocalName} '{Path(element)}': the alias '{alias}' of {name} is not defined.", "References into other documents shall use the alias of an external reference.", RepairOptions.RemoveReference, name);
                }
                else if (LookupService.IsID(value))
                {
                    if (!ids.Contains(value))
                        Add(ValidationKind.IDReference, element, $"{element.Name.LocalName} '{Path(element)}': the master '{value}' of the mirror does not exist.", "Mirrors shall name an existing master.", RepairOptions.RemoveReference, name);
                }
                else if (CAEXPathBuilder.Resolve(root, value, document.Schema) == null)
                {
                    bool version = CAEXReference.VersionReferenceElements.Contains(name);
                    Add(version ? ValidationKind.PathReference : ValidationKind.ClassPath, element,
                        $"{(version ? element.Parent : element).Name.LocalName} '{Path(element)}': {name} '{value}' names no object of the document.",
                        "References shall name existing objects.", RepairOptions.RemoveReference, version ? null : name);
                }
            }

            // mapped names
            foreach (var mapping in root.Descendants().Where(e => e.Name.LocalName is "AttributeNameMapping" or "InterfaceNameMapping" or "InterfaceIDMapping"))
            {
                var owner = mapping.Ancestors().FirstOrDefault(a => a.Name.LocalName is "InternalElement" or "SystemUnitClass");
                var kind = mapping.Name.LocalName == "AttributeNameMapping" ? "Attribute" : "ExternalInterface";
                var key = mapping.Name.LocalName == "InterfaceIDMapping" ? "ID" : "Name";
                var attribute = mapping.Attributes().FirstOrDefault(a => a.Name.LocalName.StartsWith("SystemUnit"));
                if (owner != null && attribute != null && !owner.Elements(owner.Name.Namespace + kind).Any(e => e.Attribute(key)?.Value == attribute.Value))
                    Add(ValidationKind.NameReference, mapping, $"{mapping.Name.LocalName} of '{Path(owner)}': {attribute.Name.LocalName} '{attribute.Value}' names no {kind}.", "Mappings shall name existing attributes and interfaces.", RepairOptions.RemoveElement);
            }

            // names and cardinalities
            var schema = document.SchemaManager;
            foreach (var element in root.DescendantsAndSelf())
            {
                if (element.Attribute("Name") is { } name && string.IsNullOrWhiteSpace(name.Value))
                    Add(ValidationKind.Name, element, $"{element.Name.LocalName} '{Path(element)}' has no name.", "CAEX objects shall have a name.", RepairOptions.None);
                foreach (var group in element.Elements().Where(e => e.Attribute("Name") != null).GroupBy(e => (e.Name, e.Attribute("Name").Value)).Where(g => g.Count() > 1))
                    Add(ValidationKind.Name, group.Last(), $"warning: '{Path(group.Last())}' has the name of another {group.Key.Name.LocalName} of its parent.", "Names shall be unique among siblings.", RepairOptions.None);
                foreach (var tag in element.Elements().Select(e => e.Name.LocalName).Distinct())
                {
                    var count = element.Elements(element.Name.Namespace + tag).Count();
                    var max = schema.MaxOccurence(element.Name.LocalName, tag);
                    if (Schema.AMLSchemaManager.AnyChildTags(element.Name.LocalName).Count > 0 && count > max)
                        Add(ValidationKind.Cardinality, element, $"{element.Name.LocalName} '{Path(element)}' has {count} {tag} where the schema allows {max}.", "The schema limits how often a child may occur.", RepairOptions.None);
                }
            }

            // meta information
            if (!new AMLFile(root).GetMetaInformation().Any())
                Add(ValidationKind.MetaData, root, "warning: the document names no writer (meta information).", "A document should tell the tool that wrote it.", RepairOptions.AddMetaInformation);

            // external files
            foreach (var external in document.CAEXFile.ExternalReference)
            {
                var path = external.Path;
                if (string.IsNullOrEmpty(path) || Uri.TryCreate(path, UriKind.Absolute, out var uri) && !uri.IsFile) continue;
                var inContainer = container?.Package != null && Uri.TryCreate("/" + path.TrimStart('/', '.'), UriKind.Relative, out var part) && container.PartExists(part);
                if (!inContainer && !File.Exists(NormalizeFilePath(path, document.CAEXFile)))
                    Add(ValidationKind.ExternalReference, external.Node, $"The external reference '{external.Alias}' names the missing file '{path}'.", "External references shall name existing documents.", RepairOptions.None);
            }
            return results;
        }
    }
}
