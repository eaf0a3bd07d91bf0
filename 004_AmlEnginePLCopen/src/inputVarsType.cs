using System;
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{
    /// <summary>
    /// Wraps a "inputVars" block; it inherits the variable sequence from variablesType.
    /// </summary>
    public class inputVarsType : variablesType
    {
        #region Constructors
        public inputVarsType(XElement basicNode)
            : base(basicNode)
        {
        }
        #endregion Constructors

        #region Constructor Funcs
        public static Func<XElement, inputVarsType> Constructor => p => p == null ? null : new inputVarsType (p);
        #endregion Constructor Funcs
    }
}
