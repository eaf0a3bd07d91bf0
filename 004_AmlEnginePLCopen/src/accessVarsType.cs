using System;
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{
    /// <summary>
    /// Wraps a "accessVars" block; it inherits the variable sequence from variablesType.
    /// </summary>
    public class accessVarsType : variablesType
    {
        #region Constructors
        public accessVarsType(XElement basicNode)
            : base(basicNode)
        {
        }
        #endregion Constructors

        #region Constructor Funcs
        public static Func<XElement, accessVarsType> Constructor => p => p == null ? null : new accessVarsType (p);
        #endregion Constructor Funcs
    }
}
