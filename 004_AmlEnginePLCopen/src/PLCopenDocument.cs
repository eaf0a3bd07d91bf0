using System.IO;
using System.Xml.Linq;
using Aml.Engine.XML;

namespace Aml.Engine.PLCopen
{
    /// <summary>
    /// A PLCopen XML document; its root element is the "project".
    /// </summary>
    public class PLCopenDocument : XDocument, IDocument
    {
        public PLCopenDocument(XDocument document)
            : base(document)
        {
        }

        public XDocument XDocument => this;

        /// <summary>
        /// The root "project" element, or null for a document without a root.
        /// </summary>
        public projectType project => projectType.Constructor(Root);

        /// <summary>
        /// The file the document was loaded from, or null.
        /// </summary>
        public string FileName { get; private set; }

        public static PLCopenDocument LoadFromFile(string fileName)
        {
            return new PLCopenDocument(Load(fileName)) { FileName = fileName };
        }

        public static PLCopenDocument LoadFromStream(Stream stream)
        {
            return new PLCopenDocument(Load(stream));
        }

        public void SaveToFile(string fileName, bool prettyPrint)
        {
            Save(fileName, prettyPrint ? SaveOptions.None : SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Writes the document into a new memory stream, positioned at its start.
        /// </summary>
        public Stream SaveToStream(bool prettyPrint)
        {
            var stream = new MemoryStream();
            Save(stream, prettyPrint ? SaveOptions.None : SaveOptions.DisableFormatting);
            stream.Position = 0;
            return stream;
        }
    }
}
