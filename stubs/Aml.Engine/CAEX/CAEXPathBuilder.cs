// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Text;
using System.Xml.Linq;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// Builds and takes apart CAEX paths. A path names the objects from an instance hierarchy or
    /// library down to the object, separated by '/'; in CAEX 3.0 an attribute follows its owner
    /// after '.', and a name that holds a separator is put in brackets. A reference into another
    /// document starts with the alias of its external reference and '@'.
    /// </summary>
    public static class CAEXPathBuilder
    {
        public const char AliasSeparator = '@';
        public const char ObjectSeparator = '/';
        public const char AttributeSeparator = '.';

        private static readonly char[] Special = { ObjectSeparator, AttributeSeparator, AliasSeparator, '[', ']' };

        /// <summary>
        /// The alias of a reference into another document, or null when the reference has none.
        /// </summary>
        public static string AliasFromReference(this string reference, CAEXDocument.CAEXSchema schema = CAEXDocument.CAEXSchema.CAEX3_0)
        {
            int at = AliasIndex(reference);
            return at > 0 ? reference.Substring(0, at) : null;
        }

        public static string RemoveAlias(this string reference)
        {
            int at = AliasIndex(reference);
            return at >= 0 ? reference.Substring(at + 1) : reference;
        }

        public static bool IsReferenceWithAlias(this string reference, CAEXDocument.CAEXSchema schema) => AliasIndex(reference) > 0;

        /// <summary>
        /// The path of the object prefixed by the alias of the document that holds it.
        /// </summary>
        public static string ExternalPath(CAEXBasicObject caexObject, string alias) => string.IsNullOrEmpty(alias) ? caexObject.CAEXPath() : alias + AliasSeparator + caexObject.CAEXPath();

        /// <summary>
        /// The object names of a path (with the alias as its first part unless removeAlias).
        /// </summary>
        public static IEnumerable<string> PathPartObjectNames(this string path, CAEXDocument.CAEXSchema schema, bool removeAlias = true)
        {
            var alias = AliasFromReference(path);
            var parts = Split(RemoveAlias(path), schema).Select(p => p.Name);
            return alias != null && !removeAlias ? parts.Prepend(alias) : parts;
        }

        /// <summary>
        /// The path of the object names, as the schema writes it.
        /// </summary>
        public static string CAEXPath(this IEnumerable<string> names, CAEXDocument.CAEXSchema schema)
            => string.Join(ObjectSeparator, names.Select(n => Escape(n, schema)));

        /// <summary>
        /// The object names of a path without its alias.
        /// </summary>
        public static string[] PathNameArray(this string path, CAEXDocument.CAEXSchema schema) => PathPartObjectNames(path, schema).ToArray();

        /// <summary>
        /// Whether the XML attribute holds a class path (RefBaseClassPath and the like).
        /// </summary>
        public static bool IsClassReference(this string attributeName) => CAEXReference.ClassReferenceAttributes.Contains(attributeName);

        /// <summary>
        /// Whether the XML attribute names a partner of an internal link.
        /// </summary>
        public static bool IsInternalLinkAttribute(this string attributeName) => CAEXReference.InternalLinkAttributes.Contains(attributeName);

        /// <summary>
        /// The parts of a path without alias: each name, and whether it names an attribute.
        /// </summary>
        internal static List<(string Name, bool IsAttribute)> Split(string path, CAEXDocument.CAEXSchema schema)
        {
            var parts = new List<(string, bool)>();
            if (string.IsNullOrEmpty(path)) return parts;
            var name = new StringBuilder();
            bool attribute = false, quoted = false;
            foreach (var c in path)
            {
                if (c == '[' && name.Length == 0 && !quoted && schema == CAEXDocument.CAEXSchema.CAEX3_0) quoted = true;
                else if (c == ']' && quoted) quoted = false;
                else if (!quoted && (c == ObjectSeparator || (c == AttributeSeparator && schema == CAEXDocument.CAEXSchema.CAEX3_0)))
                {
                    parts.Add((name.ToString(), attribute));
                    name.Clear();
                    attribute = c == AttributeSeparator;
                }
                else name.Append(c);
            }
            parts.Add((name.ToString(), attribute));
            return parts;
        }

        /// <summary>
        /// The path of a CAEX element: the names of its named ancestors and itself.
        /// </summary>
        public static string BuildPath(XElement element, CAEXDocument.CAEXSchema schema)
        {
            var path = new StringBuilder();
            foreach (var e in element.AncestorsAndSelf().Reverse().Where(e => e.Attribute("Name") != null && e.Parent != null))
            {
                bool attribute = e.Name.LocalName == "Attribute";
                if (path.Length > 0) path.Append(attribute && schema == CAEXDocument.CAEXSchema.CAEX3_0 ? AttributeSeparator : ObjectSeparator);
                path.Append(Escape(e.Attribute("Name").Value, schema));
            }
            return path.ToString();
        }

        private static string Escape(string name, CAEXDocument.CAEXSchema schema)
            => schema == CAEXDocument.CAEXSchema.CAEX3_0 && name.IndexOfAny(Special) >= 0 ? "[" + name + "]" : name;

        private static int AliasIndex(string reference)
        {
            if (string.IsNullOrEmpty(reference)) return -1;
            int at = reference.IndexOf(AliasSeparator);
            int bracket = reference.IndexOf('[');
            int slash = reference.IndexOf(ObjectSeparator);
            if (at < 0 || (bracket >= 0 && bracket < at) || (slash >= 0 && slash < at)) return -1;
            return at;
        }

        /// <summary>
        /// The element that the path names in the document, or null.
        /// </summary>
        internal static XElement Resolve(XElement caexFile, string path, CAEXDocument.CAEXSchema schema)
        {
            if (caexFile == null || string.IsNullOrEmpty(path)) return null;
            path = RemoveAlias(path);
            foreach (var top in caexFile.Elements())
            {
                var found = Match(top, path, schema);
                if (found != null) return found;
            }
            return null;
        }

        private static XElement Match(XElement element, string path, CAEXDocument.CAEXSchema schema)
        {
            var name = element.Attribute("Name")?.Value;
            if (name == null) return null;
            foreach (var written in new[] { name, "[" + name + "]" })
            {
                if (!path.StartsWith(written, StringComparison.Ordinal)) continue;
                if (path.Length == written.Length) return element;
                var separator = path[written.Length];
                if (separator != ObjectSeparator && separator != AttributeSeparator && separator != ':') continue;
                var rest = path.Substring(written.Length + 1);
                foreach (var child in NamedChildren(element))
                {
                    var found = Match(child, rest, schema);
                    if (found != null) return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The named child elements, also those below unnamed CAEX elements such as role
        /// requirements.
        /// </summary>
        private static IEnumerable<XElement> NamedChildren(XElement element)
        {
            foreach (var child in element.Elements())
            {
                if (child.Attribute("Name") != null) yield return child;
                else if (child.Name.LocalName is "RoleRequirements" or "SupportedRoleClass")
                    foreach (var grandChild in NamedChildren(child)) yield return grandChild;
            }
        }
    }
}
