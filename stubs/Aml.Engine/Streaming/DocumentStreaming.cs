// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml;
using System.Xml.Linq;
using Aml.Engine.CAEX;
using Aml.Engine.Xml.Extensions;

namespace Aml.Engine.Streaming
{
    /// <summary>
    /// Reads the external references of a CAEX document (a file or a web address) without loading
    /// the whole document: they stand before its instance hierarchies and libraries.
    /// </summary>
    public static class DocumentStreaming
    {
        private static readonly HttpClient Http = new();

        private static Stream Open(string address)
        {
            if (Uri.TryCreate(address, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https")
                return Http.GetStreamAsync(uri).GetAwaiter().GetResult();
            return File.OpenRead(uri?.IsFile == true ? uri.LocalPath : address);
        }

        /// <summary>
        /// The external references of the document (detached); none when it cannot be read.
        /// </summary>
        public static IEnumerable<ExternalReferenceType> ReadExternalReferenceType(string address)
        {
            var references = new List<ExternalReferenceType>();
            if (string.IsNullOrEmpty(address)) return references;
            try
            {
                using var stream = Open(address);
                using var reader = XmlReader.Create(stream, new XmlReaderSettings { IgnoreWhitespace = true });
                reader.MoveToContent();
                if (reader.LocalName != "CAEXFile") return references;
                reader.Read();
                while (!reader.EOF && reader.Depth >= 1)
                {
                    if (reader.NodeType != XmlNodeType.Element) { reader.Read(); continue; }
                    if (reader.LocalName is "InstanceHierarchy" or "InterfaceClassLib" or "RoleClassLib" or "SystemUnitClassLib" or "AttributeTypeLib") break;
                    if (reader.LocalName == "ExternalReference") references.Add((ExternalReferenceType)((XElement)XNode.ReadFrom(reader)).CreateCAEXWrapper());
                    else reader.Skip();
                }
            }
            catch (Exception e) when (e is IOException or XmlException or HttpRequestException or UnauthorizedAccessException)
            {
            }
            return references;
        }

        private static IEnumerable<string> Addresses(string address, Func<ExternalReferenceType, bool> kind)
            => ReadExternalReferenceType(address).Where(kind).Select(r => Resolve(address, r.Path)).ToList();

        /// <summary>
        /// The address of a reference path, relative ones taken from the document's address.
        /// </summary>
        private static string Resolve(string address, string path)
        {
            if (string.IsNullOrEmpty(path) || Uri.TryCreate(path, UriKind.Absolute, out _)) return path;
            if (Uri.TryCreate(address, UriKind.Absolute, out var baseUri) && !baseUri.IsFile) return new Uri(baseUri, path).ToString();
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(address)) ?? string.Empty, path));
        }

        /// <summary>
        /// The addresses of the newer versions that the document names.
        /// </summary>
        public static IEnumerable<string> NewDocumentVersions(string address) => Addresses(address, r => r.IsNewVersionReference);

        /// <summary>
        /// The addresses of the older versions that the document names.
        /// </summary>
        public static IEnumerable<string> OldDocumentVersions(string address) => Addresses(address, r => r.IsVersionReference && !r.IsNewVersionReference);
    }
}
