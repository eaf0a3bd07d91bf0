using System;
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{
    /// <summary>
    /// Wraps a "inOutVars" block; it inherits the variable sequence from variablesType.
    /// </summary>
    public class inOutVarsType : variablesType
    {
        #region Constructors
        public inOutVarsType(XElement basicNode)
            : base(basicNode)
        {
        }
        #endregion Constructors

        #region Constructor Funcs
        public static Func<XElement, inOutVarsType> Constructor => p => p == null ? null : new inOutVarsType (p);
        #endregion Constructor Funcs
    }
}
