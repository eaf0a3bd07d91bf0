/*
 * Wraps a tempVars list; the variable sequence comes from variablesType, and the factory turns a
 * null element into null rather than a wrapper.
 */
using System;
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{
    
    public class tempVarsType : variablesType
    {
        #region Constructors
        public tempVarsType(XElement basicNode)
            : base(basicNode)
        {
        }
        #endregion Constructors

        #region Constructor Funcs
        public static Func<XElement, tempVarsType> Constructor => p => p == null ? null : new tempVarsType (p);
        #endregion Constructor Funcs
    }
}
