/*
 * Base for variable lists such as tempVars; it exposes the variable children as a sequence created
 * on first access.
 */
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{
    public class variablesType : PLCopenWrapper
    {
        /// <summary>
        /// Protected so that subclasses share the same cached sequence.
        /// </summary>
        protected PLCopenSequence<variableType> _variable;
        #region Constructors
        public variablesType(XElement basicNode)
            : base(basicNode)
        {
        }
        #endregion Constructors
        public PLCopenSequence<variableType> variable => this._variable ?? (this._variable = new PLCopenSequence<variableType>(this.Node, PLCopen_CLASSModel_TagNames.VARIABLE_TYPE, variableType.Constructor));
    }
}
