/*
 * Wraps an SFC body element with no members beyond the base wrapper.
 */
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{
    public class SFCType : PLCopenWrapper
    {
        public SFCType(XElement basicNode)
            : base(basicNode)
        {
        }
    }
}
