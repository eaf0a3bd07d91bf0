// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;

namespace Aml.Engine.Services
{
    /// <summary>
    /// Transforms CAEX documents between the schemas 2.15 and 3.0.
    /// </summary>
    public interface ISchemaTransform
    {
        /// <summary>
        /// The document in the schema: a new document, or the document itself when it has the
        /// schema already.
        /// </summary>
        CAEXDocument TransformTo(CAEXDocument document, CAEXDocument.CAEXSchema schema);
    }

    /// <summary>
    /// The transformation between CAEX 2.15 and 3.0: the namespace and schema version, the
    /// AutomationML version (AdditionalInformation / SuperiorStandardVersion), the writer headers
    /// (WriterHeader / SourceDocumentInformation), internal link partners ("ID:name" / interface
    /// ID), mapping objects (below supported role classes / below internal elements) and, towards
    /// 2.15, leaving out what 2.15 does not have (attribute type libraries, attribute IDs and type
    /// references, nested interfaces, source object information, ID mappings, further role
    /// requirements).
    /// </summary>
    public class CAEXSchemaTransformer : ISchemaTransform
    {
        public static CAEXSchemaTransformer Register()
        {
            var service = new CAEXSchemaTransformer();
            ServiceLocator.Register<ISchemaTransform>(service);
            return service;
        }

        public CAEXDocument TransformTo(CAEXDocument document, CAEXDocument.CAEXSchema schema)
        {
            if (document == null) return null;
            if (document.Schema == schema) return document;
            var source = document.XDocument.Root;
            var target = CAEXDocument.New_CAEXDocument(schema);
            var root = target.XDocument.Root;
            XNamespace ns = root.Name.Namespace;
            root.SetAttributeValue("FileName", source.Attribute("FileName")?.Value ?? string.Empty);
            var meta = new AMLFile(source).GetMetaInformation().ToList();
            var version = new AMLFile(source).AutomationMLVersion;
            root.Elements().Remove();
            foreach (var element in source.Elements())
            {
                if (IsHeaderOfOtherSchema(element)) continue;
                var copy = new XElement(element);
                foreach (var e in copy.DescendantsAndSelf().Where(e => e.Name.Namespace == source.Name.Namespace).ToList()) e.Name = ns + e.Name.LocalName;
                root.Add(copy);
            }
            var file = new AMLFile(root);
            if (schema == CAEXDocument.CAEXSchema.CAEX3_0)
            {
                Schema.AMLSchemaManager.AddChild(root, new XElement(ns + "SuperiorStandardVersion", "AutomationML " + (string.IsNullOrEmpty(version) || version.StartsWith("2.0") ? "2.10" : version)));
                meta.ForEach(file.SetMetaInformation);
                LinksToInterfaceIDs(root);
                MappingsToInternalElements(root);
            }
            else
            {
                Schema.AMLSchemaManager.AddChild(root, new XElement(ns + "AdditionalInformation", new XAttribute("AutomationMLVersion", "2.0")));
                meta.ForEach(file.SetMetaInformation);
                LinksToOwnerIDs(root);
                MappingsToSupportedRoles(root);
                LeaveOutCAEX3(root);
            }
            target.FilePath = document.FilePath;
            return target;
        }

        /// <summary>
        /// Whether a child of the CAEXFile holds what the transformation writes anew: the
        /// AutomationML version and the writer headers.
        /// </summary>
        private static bool IsHeaderOfOtherSchema(XElement element)
            => element.Name.LocalName is "SuperiorStandardVersion" or "SourceDocumentInformation"
               || element.Name.LocalName == "AdditionalInformation" && (element.Attribute("AutomationMLVersion") != null || element.Element(element.Name.Namespace + "WriterHeader") != null);

        private static void LinksToInterfaceIDs(XElement root)
        {
            foreach (var side in Sides(root).Where(a => a.Value.Contains(':')).ToList())
            {
                int separator = side.Value.IndexOf(':');
                var owner = root.Descendants().FirstOrDefault(e => e.Attribute("ID")?.Value == side.Value.Substring(0, separator));
                var target = owner?.Elements(root.Name.Namespace + "ExternalInterface").FirstOrDefault(e => e.Attribute("Name")?.Value == side.Value.Substring(separator + 1));
                if (target == null) continue;
                if (target.Attribute("ID") == null) target.SetAttributeValue("ID", CAEXObject.NewGUID);
                side.Value = target.Attribute("ID").Value;
            }
        }

        private static void LinksToOwnerIDs(XElement root)
        {
            foreach (var side in Sides(root).Where(a => !a.Value.Contains(':')).ToList())
            {
                var target = root.Descendants(root.Name.Namespace + "ExternalInterface").FirstOrDefault(e => e.Attribute("ID")?.Value == side.Value);
                var owner = target?.Ancestors().FirstOrDefault(a => a.Name.LocalName != "ExternalInterface");
                if (owner == null) continue;
                if (owner.Attribute("ID") == null) owner.SetAttributeValue("ID", CAEXObject.NewGUID);
                side.Value = owner.Attribute("ID").Value + ":" + target.Attribute("Name")?.Value;
            }
        }

        private static IEnumerable<XAttribute> Sides(XElement root)
            => root.Descendants(root.Name.Namespace + "InternalLink").SelectMany(l => new[] { l.Attribute("RefPartnerSideA"), l.Attribute("RefPartnerSideB") }).Where(a => a != null);

        private static void MappingsToInternalElements(XElement root)
        {
            foreach (var mapping in root.Descendants(root.Name.Namespace + "MappingObject").Where(m => m.Parent?.Name.LocalName == "SupportedRoleClass").ToList())
            {
                var supported = mapping.Parent;
                mapping.Remove();
                mapping.SetAttributeValue("RefBaseRoleClassPath", supported.Attribute("RefRoleClassPath")?.Value);
                if (supported.Parent?.Name.LocalName == "InternalElement") Schema.AMLSchemaManager.AddChild(supported.Parent, mapping);
            }
        }

        private static void MappingsToSupportedRoles(XElement root)
        {
            foreach (var mapping in root.Descendants(root.Name.Namespace + "MappingObject").Where(m => m.Parent?.Name.LocalName == "InternalElement").ToList())
            {
                var element = mapping.Parent;
                var path = mapping.Attribute("RefBaseRoleClassPath")?.Value;
                mapping.Remove();
                foreach (var attribute in new[] { "RefBaseRoleClassPath", "Name", "ID" }) mapping.Attribute(attribute)?.Remove();
                var supported = element.Elements(root.Name.Namespace + "SupportedRoleClass").FirstOrDefault(s => path == null || s.Attribute("RefRoleClassPath")?.Value == path);
                if (supported != null && supported.Element(root.Name.Namespace + "MappingObject") == null) Schema.AMLSchemaManager.AddChild(supported, mapping);
            }
        }

        private static void LeaveOutCAEX3(XElement root)
        {
            root.Descendants().Where(e => e.Name.LocalName is "AttributeTypeLib" or "SourceObjectInformation" or "InterfaceIDMapping"
                || e.Name.LocalName == "ExternalInterface" && e.Parent?.Name.LocalName is "ExternalInterface" or "InterfaceClass").ToList().Remove();
            foreach (var attribute in root.Descendants(root.Name.Namespace + "Attribute")) attribute.Attributes().Where(a => a.Name.LocalName is "ID" or "RefAttributeType").Remove();
            foreach (var link in root.Descendants(root.Name.Namespace + "InternalLink")) link.Attribute("ID")?.Remove();
            foreach (var element in root.Descendants(root.Name.Namespace + "InternalElement"))
            {
                foreach (var requirement in element.Elements(root.Name.Namespace + "RoleRequirements").Skip(1).ToList())
                {
                    requirement.Remove();
                    var path = requirement.Attribute("RefBaseRoleClassPath")?.Value;
                    if (!element.Elements(root.Name.Namespace + "SupportedRoleClass").Any(s => s.Attribute("RefRoleClassPath")?.Value == path))
                        Schema.AMLSchemaManager.AddChild(element, new XElement(root.Name.Namespace + "SupportedRoleClass", new XAttribute("RefRoleClassPath", path ?? string.Empty)));
                }
            }
        }
    }
}
