// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves.
using System.Xml.Linq;

namespace Aml.Engine.XML
{
    /// <summary>
    /// A document held as XML that can be written to a stream.
    /// </summary>
    public interface IDocument
    {
        XDocument XDocument { get; }

        Stream SaveToStream(bool prettyPrint);
    }
}
