/*
 * Wraps an SFC step element; name reads the step's name attribute on each access, with no caching.
 */
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{
    public class stepType : PLCopenWrapper, INamed
    {
        #region Constructors
        public stepType(XElement basicNode)
            : base(basicNode)
        {
        }
        #endregion Constructors
        #region

        public string name => GetXAttributeValue((XName)"name");
        #endregion
    }
}
