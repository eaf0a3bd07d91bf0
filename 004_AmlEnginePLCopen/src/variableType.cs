/*
 * Wraps a variable element, exposing its globalId and name attributes and its type child.
 */
using System;
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{
    
    public class variableType : PLCopenWrapper, IIDentifier, INamed
    {
        #region Constructors
        public variableType(XElement basicNode)
            : base(basicNode)
        {
        }
        #endregion Constructors

        /// <summary>
        /// Builds a new typeType on each read from the first type child in the variable's own
        /// namespace, with no caching.
        /// </summary>
        public typeType type => new typeType(Node.Element(XName("type")));
        public string globalId { get => GetXAttributeValue((XName) "globalId"); set => SetXAttributeValue((XName) "globalId", value); }
        public string name => GetXAttributeValue((XName)"name");

        #region Constructor Funcs
        public static Func<XElement, variableType> Constructor => p => p == null ? null : new variableType (p);
        #endregion Constructor Funcs
    }
}
