/*
 * Exposes the eight kinds of variable blocks under a program unit's interface element as typed
 * sequences. Each property builds its sequence the first time it is read and keeps it in the
 * matching field, so later reads return the same object. Every sequence is given the wrapped node,
 * the tag name of its block kind and that kind's constructor, which it uses to find and wrap the
 * child elements of that kind.
 */
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{
    /// <summary>
    /// Wraps the "interface" element of a program unit with its variable blocks; the node may be
    /// null, and then every block sequence is empty.
    /// </summary>
    public class interfaceType : PLCopenWrapper
    {
        /// <summary>
        /// Cached sequences, one per block kind; each stays null until its property is first read.
        /// </summary>
        private PLCopenSequence<inputVarsType> _inputVars;
        private PLCopenSequence<outputVarsType> _outputVars;
        private PLCopenSequence<inOutVarsType> _inOutVars;
        private PLCopenSequence<localVarsType> _localVars;
        private PLCopenSequence<tempVarsType> _tempVars;
        private PLCopenSequence<externalVarsType> _externalVars;
        private PLCopenSequence<globalVarsType> _globalVars;
        private PLCopenSequence<accessVarsType> _accessVars;

        #region Constructors
        /// <summary>
        /// Only hands the node to the base; no sequence is built until a property is read.
        /// </summary>
        public interfaceType(XElement basicNode)
            : base(basicNode)
        {
        }
        #endregion Constructors

        /// <summary>
        /// The ?? with assignment builds the sequence once, over the Node held at that moment; each
        /// of the eight properties follows the same pattern with its own tag and constructor.
        /// </summary>
        public PLCopenSequence<inputVarsType> inputVars => this._inputVars ?? (this._inputVars = new PLCopenSequence<inputVarsType>(this.Node, PLCopen_CLASSModel_TagNames.INPUTVARS_TYPE, inputVarsType.Constructor));
        public PLCopenSequence<outputVarsType> outputVars => this._outputVars ?? (this._outputVars = new PLCopenSequence<outputVarsType>(this.Node, PLCopen_CLASSModel_TagNames.OUTPUTVARS_TYPE, outputVarsType.Constructor));
        public PLCopenSequence<inOutVarsType> inOutVars => this._inOutVars ?? (this._inOutVars = new PLCopenSequence<inOutVarsType>(this.Node, PLCopen_CLASSModel_TagNames.INOUTVARS_TYPE, inOutVarsType.Constructor));
        public PLCopenSequence<localVarsType> localVars => this._localVars ?? (this._localVars = new PLCopenSequence<localVarsType>(this.Node, PLCopen_CLASSModel_TagNames.LOCALVARS_TYPE, localVarsType.Constructor));
        public PLCopenSequence<tempVarsType> tempVars => this._tempVars ?? (this._tempVars = new PLCopenSequence<tempVarsType>(this.Node, PLCopen_CLASSModel_TagNames.TEMPVARS_TYPE, tempVarsType.Constructor));
        public PLCopenSequence<externalVarsType> externalVars => this._externalVars ?? (this._externalVars = new PLCopenSequence<externalVarsType>(this.Node, PLCopen_CLASSModel_TagNames.EXTERNALVARS_TYPE, externalVarsType.Constructor));
        public PLCopenSequence<globalVarsType> globalVars => this._globalVars ?? (this._globalVars = new PLCopenSequence<globalVarsType>(this.Node, PLCopen_CLASSModel_TagNames.GLOBALVARS_TYPE, globalVarsType.Constructor));
        public PLCopenSequence<accessVarsType> accessVars => this._accessVars ?? (this._accessVars = new PLCopenSequence<accessVarsType>(this.Node, PLCopen_CLASSModel_TagNames.ACCESSVARS_TYPE, accessVarsType.Constructor));
    }
}
