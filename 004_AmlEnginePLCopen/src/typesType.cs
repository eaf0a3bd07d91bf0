/*
 * Wraps a types element and gives access to its pous children through a sequence created on first
 * use.
 */
using System;
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{

    public class typesType : PLCopenWrapper
    {
        private PLCopenSequence<pousType> _pous;
        #region Constructors
        public typesType(XElement basicNode)
            : base(basicNode)
        {
        }
        #endregion Constructors

        #region Constructor Funcs
        public static Func<XElement, typesType> Constructor => p => p == null ? null : new typesType (p);
        #endregion Constructor Funcs
        /// <summary>
        /// Cached in _pous, so every read on this wrapper returns the same sequence object.
        /// </summary>
        public PLCopenSequence<pousType> pous => this._pous ?? (this._pous = new PLCopenSequence<pousType>(this.Node, PLCopen_CLASSModel_TagNames.POUS_TYPE, pousType.Constructor));
    }
}
