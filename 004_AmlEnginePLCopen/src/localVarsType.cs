using System;
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{
    /// <summary>
    /// Wraps a "localVars" block; it inherits the variable sequence from variablesType.
    /// </summary>
    public class localVarsType : variablesType
    {
        #region Constructors
        public localVarsType(XElement basicNode)
            : base(basicNode)
        {
        }
        #endregion Constructors

        #region Constructor Funcs
        public static Func<XElement, localVarsType> Constructor => p => p == null ? null : new localVarsType (p);
        #endregion Constructor Funcs
    }
}
