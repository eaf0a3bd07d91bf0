/*
 * Wraps a transition element; globalId reads and writes the attribute directly on the node, while
 * name is read-only and re-read on every access.
 */
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{
    public class transitionType : PLCopenWrapper, IIDentifier, INamed
    {
        #region Constructors
        public transitionType(XElement basicNode)
            : base(basicNode)
        {
        }
        #endregion Constructors
        #region
        public string globalId { get => GetXAttributeValue((XName) "globalId"); set => SetXAttributeValue((XName) "globalId", value); }
        public string name => GetXAttributeValue((XName) "name");
        #endregion
    }
}
