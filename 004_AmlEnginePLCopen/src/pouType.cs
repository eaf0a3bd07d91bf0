/*
 * Wraps a pou element, exposing its name, pouType and globalId attributes, its interface child and
 * a sequence over its body children.
 */
using System;
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{

    public class pouType : PLCopenWrapper, IIDentifier, INamed
    {
        #region Constructors
        public pouType(XElement basicNode)
            : base(basicNode)
        {
        }
        #endregion Constructors
        
        #region Constructor Funcs
        /// <summary>
        /// Factory used by sequences; it maps a null element to null instead of wrapping it.
        /// </summary>
        public static Func<XElement, pouType> Constructor => p => p == null ? null : new pouType (p);
        #endregion Constructor Funcs

        #region variables
        private PLCopenSequence<bodyType> _body;
        #endregion variables

        #region properties
        public string name => GetXAttributeValue((XName)"name");
        public string pouTypeAtt => GetXAttributeValue((XName) "pouType");
        public string globalId { get => GetXAttributeValue((XName) "globalId"); set => SetXAttributeValue((XName) "globalId", value); }

        public interfaceType interFace => new interfaceType(Node.Element(XName("interface")));

        /// <summary>
        /// Built on first access and cached in _body, so repeated reads on one wrapper share a
        /// sequence; other pouType instances for the same element build their own.
        /// </summary>
        public PLCopenSequence<bodyType> body => this._body ?? (this._body = new PLCopenSequence<bodyType>(this.Node, PLCopen_CLASSModel_TagNames.BODY_TYPE, bodyType.Constructor));

        #endregion properties
    }
}
