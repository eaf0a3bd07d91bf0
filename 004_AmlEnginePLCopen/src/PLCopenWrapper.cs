using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Aml.Engine.PLCopen.Extensions;

namespace Aml.Engine.PLCopen
{
    /// <summary>
    /// Base of the PLCopen wrapper classes: holds one XML element, which may be null when the
    /// wrapped element does not exist.
    /// </summary>
    public class PLCopenWrapper : IPLCopenWrapper
    {
        #region Constructors
        public PLCopenWrapper(XElement basicNode)
        {
            Node = basicNode;
        }
        #endregion Constructors

        public XElement Node { get; }

        public bool Exists => Node != null;

        public PLCopenWrapper PLCopenParent => PLCopenExtensions.CreatePLCopenWrapper<PLCopenWrapper>(Node?.Parent);

        public PLCopenWrapper PLCopenChild(string tagName)
        {
            return PLCopenExtensions.CreatePLCopenWrapper<PLCopenWrapper>(Node?.Element(XName(tagName)));
        }

        public IEnumerable<PLCopenWrapper> PLCopenChildren(string tagName)
        {
            return Node?.Elements(XName(tagName)).Select(e => e.CreatePLCopenWrapper()) ?? Enumerable.Empty<PLCopenWrapper>();
        }

        /// <summary>
        /// Qualifies the tag name with the namespace of the wrapped element.
        /// </summary>
        public XName XName(string tagName)
        {
            return Node.XName(tagName);
        }

        /// <summary>
        /// The value of the attribute, or null when the attribute is absent.
        /// </summary>
        public string GetXAttributeValue(XName attributeName)
        {
            return Node.Attribute(attributeName)?.Value;
        }

        /// <summary>
        /// Sets the attribute; a null value removes it.
        /// </summary>
        public void SetXAttributeValue(XName attributeName, string value)
        {
            Node.SetAttributeValue(attributeName, value);
        }
    }
}
