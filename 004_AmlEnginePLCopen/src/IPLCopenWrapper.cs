/*
 * Extends the XML wrapper contract with navigation to PLCopen-wrapped children by tag name and to
 * the wrapped parent.
 */
using System.Collections.Generic;
using Aml.Engine.XML;

namespace Aml.Engine.PLCopen
{
    public interface IPLCopenWrapper : IXMLWrapper
    {
        PLCopenWrapper PLCopenChild(string tagName);

        IEnumerable<PLCopenWrapper> PLCopenChildren(string tagName);
        PLCopenWrapper PLCopenParent { get; }
    }
}
