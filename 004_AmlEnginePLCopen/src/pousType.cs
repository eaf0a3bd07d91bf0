/*
 * Wraps a pous container and exposes its pou children as a sequence that is built on first access
 * and then cached in _pou.
 */
using System;
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{
    public class pousType : PLCopenWrapper
    {
        private PLCopenSequence<pouType> _pou;

        public pousType(XElement basicNode)
            : base(basicNode)
        {
        }

        public static Func<XElement, pousType> Constructor => p => p == null ? null : new pousType (p);
        public PLCopenSequence<pouType> pou => this._pou ?? (this._pou = new PLCopenSequence<pouType>(this.Node, PLCopen_CLASSModel_TagNames.POU_TYPE, pouType.Constructor));
    }
}
