using System;
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{
    /// <summary>
    /// Wraps a "body" element; its language is the child element that is present (SFC, FBD, IL,
    /// ST or LD). A missing language child gives a wrapper with a null node.
    /// </summary>
    public class bodyType : PLCopenWrapper
    {
        #region Constructors
        public bodyType(XElement basicNode)
            : base(basicNode)
        {
        }
        #endregion Constructors

        #region Constructor Funcs
        public static Func<XElement, bodyType> Constructor => p => p == null ? null : new bodyType (p);
        #endregion Constructor Funcs

        public SFCType SFC => new SFCType(Node.Element(XName(PLCopen_CLASSModel_TagNames.SFC_TYPE)));
        public PLCopenWrapper FBD => new PLCopenWrapper(Node.Element(XName(PLCopen_CLASSModel_TagNames.FBD_TYPE)));
        public PLCopenWrapper IL => new PLCopenWrapper(Node.Element(XName(PLCopen_CLASSModel_TagNames.IL_TYPE)));
        public STType ST => new STType(Node.Element(XName(PLCopen_CLASSModel_TagNames.ST_TYPE)));
        public PLCopenWrapper LD => new PLCopenWrapper(Node.Element(XName(PLCopen_CLASSModel_TagNames.LD_TYPE)));
    }
}
