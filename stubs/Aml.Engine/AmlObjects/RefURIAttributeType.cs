// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;
using Aml.Engine.CAEX;

namespace Aml.Engine.AmlObjects
{
    /// <summary>
    /// An attribute whose value is a URI (xs:anyURI) naming external data: a file, a part of a
    /// container, or a web address, optionally with a fragment after '#'.
    /// </summary>
    public partial class RefURIAttributeType : AttributeType
    {
        public RefURIAttributeType(XElement node) : base(node)
        {
        }

        /// <summary>
        /// The URI without its fragment.
        /// </summary>
        public string FilePath
        {
            get
            {
                var value = Value;
                if (string.IsNullOrEmpty(value)) return value;
                int hash = value.IndexOf('#');
                return Uri.UnescapeDataString(hash < 0 ? value : value.Substring(0, hash));
            }
        }

        /// <summary>
        /// The URI, relative or absolute; null when the value is none.
        /// </summary>
        public Uri TheUri => Uri.TryCreate(Value, UriKind.RelativeOrAbsolute, out var uri) ? uri : null;

        public bool IsAbsoluteUri() => TheUri?.IsAbsoluteUri == true;

        /// <summary>
        /// Whether the URI names a file of the file system (a file URI or a local path), not a web
        /// address or a container part.
        /// </summary>
        public bool IsFile()
        {
            var path = FilePath;
            if (string.IsNullOrEmpty(path)) return false;
            if (Uri.TryCreate(path, UriKind.Absolute, out var uri)) return uri.IsFile;
            return !path.StartsWith("/");
        }
    }
}
