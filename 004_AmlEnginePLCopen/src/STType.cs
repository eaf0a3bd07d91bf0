/*
 * Wraps an ST body element with no members beyond the base wrapper.
 */
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{
    public class STType : PLCopenWrapper
    {
        public STType(XElement basicNode)
            : base(basicNode)
        {
        }
    }
}
