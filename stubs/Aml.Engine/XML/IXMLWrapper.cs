// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;

namespace Aml.Engine.XML
{
    /// <summary>
    /// An object that wraps one XML element.
    /// </summary>
    public interface IXMLWrapper
    {
        XElement Node { get; }
    }
}
