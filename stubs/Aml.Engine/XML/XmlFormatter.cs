// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;

namespace Aml.Engine.XML
{
    /// <summary>
    /// Writes XML elements as text.
    /// </summary>
    public static class XmlFormatter
    {
        /// <summary>
        /// The element as indented XML text of its own, with the namespace declarations it needs
        /// and without the whitespace it was laid out with, so that the text parses back to it.
        /// </summary>
        public static string NormalizedXmlFormat(XElement element)
            => element == null ? string.Empty : XElement.Parse(element.ToString(SaveOptions.DisableFormatting)).ToString();
    }
}
