using System.Collections.Generic;
using System.Xml.Linq;

namespace Aml.Editor.ViewModels.CAEXEditors
{
    /// <summary>
    /// Compares XML elements by the value of one XML attribute, e.g. two SupportedRoleClass elements
    /// with the same RefRoleClassPath are equal. Elements without that attribute are equal to each
    /// other.
    /// </summary>
    public class AttributeValueComparer : IEqualityComparer<XElement>
    {
        private readonly XName _attributeName;

        public AttributeValueComparer(string attributeName)
        {
            _attributeName = attributeName;
        }

        public bool Equals(XElement x, XElement y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return x.Attribute(_attributeName)?.Value == y.Attribute(_attributeName)?.Value;
        }

        public int GetHashCode(XElement obj)
        {
            return obj?.Attribute(_attributeName)?.Value.GetHashCode() ?? 0;
        }
    }
}
