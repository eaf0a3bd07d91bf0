// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves.
using System.Xml.Linq;
using Aml.Engine.CAEX;

namespace Aml.Engine.Xml.Extensions
{
    /// <summary>
    /// Operations on the XML elements of a CAEX document.
    /// </summary>
    public static class XmlOperation
    {
        /// <summary>
        /// The CAEX wrapper of the element; null for elements that are no CAEX objects.
        /// </summary>
        public static CAEXWrapper CreateCAEXWrapper(this XElement element) => CAEXWrapperFactory.Wrap(element);
    }
}
