using System;
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{
    /// <summary>
    /// Wraps a "globalVars" block; it inherits the variable sequence from variablesType.
    /// </summary>
    public class globalVarsType : variablesType
    {
        #region Constructors
        public globalVarsType(XElement basicNode)
            : base(basicNode)
        {
        }
        #endregion Constructors

        #region Constructor Funcs
        public static Func<XElement, globalVarsType> Constructor => p => p == null ? null : new globalVarsType (p);
        #endregion Constructor Funcs
    }
}
