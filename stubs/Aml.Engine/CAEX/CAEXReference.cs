// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;
using Aml.Engine.Xml.Extensions;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// A reference held in a CAEX document: an XML attribute (such as RefBaseClassPath or
    /// RefPartnerSideA) or a text element (the OldVersion and NewVersion of a revision).
    /// </summary>
    public interface ICAEXReference
    {
        /// <summary>
        /// The CAEX object that holds the reference.
        /// </summary>
        CAEXBasicObject CaexObject { get; }

        string ReferenceAttributeName { get; }

        string ReferenceAttributeValue { get; }

        void SetValue(string value);
    }

    /// <summary>
    /// A reference by attribute or by text element.
    /// </summary>
    public class CAEXReference : ICAEXReference
    {
        /// <summary>
        /// The XML attributes that hold paths to CAEX classes.
        /// </summary>
        public static readonly string[] ClassReferenceAttributes = { "RefBaseClassPath", "RefBaseSystemUnitPath", "RefRoleClassPath", "RefBaseRoleClassPath", "RefAttributeType" };

        /// <summary>
        /// The XML attributes of internal links that name interfaces by ID.
        /// </summary>
        public static readonly string[] InternalLinkAttributes = { "RefPartnerSideA", "RefPartnerSideB" };

        /// <summary>
        /// The text elements of revisions that hold paths to other versions of an object.
        /// </summary>
        public static readonly string[] VersionReferenceElements = { "OldVersion", "NewVersion" };

        public CAEXReference(XElement element, string referenceName)
        {
            Element = element;
            ReferenceAttributeName = referenceName;
        }

        public XElement Element { get; }

        public string ReferenceAttributeName { get; }

        private bool IsTextElement => Element.Name.LocalName == ReferenceAttributeName;

        public CAEXBasicObject CaexObject => (IsTextElement ? Element.Parent : Element)?.CreateCAEXWrapper() as CAEXBasicObject;

        public string ReferenceAttributeValue => IsTextElement ? Element.Value : Element.Attribute(ReferenceAttributeName)?.Value;

        public string Alias => CAEXPathBuilder.AliasFromReference(ReferenceAttributeValue);

        public void SetValue(string value)
        {
            if (IsTextElement) Element.Value = value ?? string.Empty;
            else Element.SetAttributeValue(ReferenceAttributeName, value);
        }

        /// <summary>
        /// Every reference below and at the element.
        /// </summary>
        public static IEnumerable<CAEXReference> All(XElement scope)
        {
            foreach (var element in scope.DescendantsAndSelf())
            {
                foreach (var attribute in element.Attributes())
                {
                    var name = attribute.Name.LocalName;
                    if (ClassReferenceAttributes.Contains(name) || InternalLinkAttributes.Contains(name))
                        yield return new CAEXReference(element, name);
                }
                if (VersionReferenceElements.Contains(element.Name.LocalName) && element.Parent?.Name.LocalName == "Revision")
                    yield return new CAEXReference(element, element.Name.LocalName);
            }
        }
    }
}
