using System;
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{
    /// <summary>
    /// Wraps a "externalVars" block; it inherits the variable sequence from variablesType.
    /// </summary>
    public class externalVarsType : variablesType
    {
        #region Constructors
        public externalVarsType(XElement basicNode)
            : base(basicNode)
        {
        }
        #endregion Constructors

        #region Constructor Funcs
        public static Func<XElement, externalVarsType> Constructor => p => p == null ? null : new externalVarsType (p);
        #endregion Constructor Funcs
    }
}
