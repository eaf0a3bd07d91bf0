using System;
using System.Linq;
using System.Xml.Linq;

namespace Aml.Engine.PLCopen
{
    
    /// <summary>
    /// Wraps a "type" element whose first child element names the data type.
    /// </summary>
    public class typeType : PLCopenWrapper
    {
        public typeType(XElement basicNode)
            : base(basicNode)
        {
        }

        /// <summary>
        /// Gets a constructor function for creating <see cref="typeType"/> instances.
        /// </summary>
        /// <value>
        /// A <see cref="Func{XElement, typeType}"/> delegate that takes an <see cref="XElement"/> and returns a new <see cref="typeType"/> instance.
        /// </value>
        public static Func<XElement, typeType> Constructor => p => p == null ? null : new typeType (p);

        /// <summary>
        /// For a type like &lt;type&gt;&lt;INT/&gt;&lt;/type&gt; this gives "INT"; null when the
        /// element has no children.
        /// </summary>
        public string Value => this.Node.Elements().FirstOrDefault()?.Name.LocalName;
    }
}
