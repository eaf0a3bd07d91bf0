/*
 * Wraps a simultaneousConvergence element of an SFC body, adding nothing to the base wrapper.
 */
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{
    public class simultaneousConvergenceType : PLCopenWrapper
    {
        #region Constructors
        public simultaneousConvergenceType(XElement basicNode)
            : base(basicNode)
        {
        }
        #endregion Constructors
    }
}
