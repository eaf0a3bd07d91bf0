/*
 * Wraps a simultaneousDivergence element of an SFC body, adding nothing to the base wrapper.
 */
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{
    public class simultaneousDivergenceType : PLCopenWrapper
    {
        #region Constructors
        public simultaneousDivergenceType(XElement basicNode)
            : base(basicNode)
        {
        }
        #endregion Constructors
    }
}
