/*
 * Wraps the project root element and exposes its types children as a PLCopenSequence of typesType,
 * built on first access and cached.
 */
using System;
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{
    
    public class projectType : PLCopenWrapper
    {
        private PLCopenSequence<typesType> _types;
        #region Constructors
        public projectType(XElement basicNode)
            : base(basicNode)
        {
        }
        #endregion Constructors
        #region Constructor Funcs
        /// <summary>
        /// Maps null to null, so callers can pass an element that may be missing.
        /// </summary>
        public static Func<XElement, projectType> Constructor => p => p == null ? null : new projectType (p);
        #endregion Constructor Funcs
        public PLCopenSequence<typesType> types => this._types ?? (this._types = new PLCopenSequence<typesType>(this.Node, PLCopen_CLASSModel_TagNames.TYPES_TYPE, typesType.Constructor));
    }
}
