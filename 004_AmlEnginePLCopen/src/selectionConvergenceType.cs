/*
 * Wraps a selectionConvergence element of an SFC body, adding nothing to the base wrapper.
 */
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{
    public class selectionConvergenceType : PLCopenWrapper
    {
        #region Constructors
        public selectionConvergenceType(XElement basicNode)
            : base(basicNode)
        {
        }
        #endregion Constructors
    }
}
