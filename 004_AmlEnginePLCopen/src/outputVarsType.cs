using System;
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{
    /// <summary>
    /// Wraps a "outputVars" block; it inherits the variable sequence from variablesType.
    /// </summary>
    public class outputVarsType : variablesType
    {
        #region Constructors
        public outputVarsType(XElement basicNode)
            : base(basicNode)
        {
        }
        #endregion Constructors

        #region Constructor Funcs
        public static Func<XElement, outputVarsType> Constructor => p => p == null ? null : new outputVarsType (p);
        #endregion Constructor Funcs
    }
}
