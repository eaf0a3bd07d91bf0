// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;

namespace Aml.Engine.Xml.Extensions
{
    /// <summary>
    /// Operations on the XML elements of a CAEX document.
    /// </summary>
    public static class XmlOperation
    {
        private static readonly string[] ClassTags = { "RoleClass", "SystemUnitClass", "InterfaceClass", "AttributeType" };

        /// <summary>
        /// The CAEX wrapper of the element; null for elements that are no CAEX objects.
        /// </summary>
        public static CAEXWrapper CreateCAEXWrapper(this XElement element) => CAEXWrapperFactory.Wrap(element);

        /// <summary>
        /// Whether the element is a class (role, system unit, interface class or attribute type);
        /// unless validateOnlyName, it must also stand in a class library.
        /// </summary>
        public static bool IsCAEXClass(this XElement element, bool validateOnlyName = false)
            => element != null && ClassTags.Contains(element.Name.LocalName)
               && (validateOnlyName || element.Ancestors().Any(a => a.Name.LocalName.EndsWith("ClassLib") || a.Name.LocalName == "AttributeTypeLib"));

        /// <summary>
        /// Whether the element is a class library.
        /// </summary>
        public static bool IsLibrary(this XElement element) => element?.Name.LocalName is "InterfaceClassLib" or "RoleClassLib" or "SystemUnitClassLib" or "AttributeTypeLib";

        public static bool IsAttribute(this XElement element) => element?.Name.LocalName == "Attribute";

        /// <summary>
        /// Whether the element is an attribute of an object (not nested in another attribute).
        /// </summary>
        public static bool IsBasicAttribute(this XElement element) => element.IsAttribute() && element.Parent?.Name.LocalName != "Attribute";

        public static bool IsExternalInterface(this XElement element) => element?.Name.LocalName == "ExternalInterface";

        /// <summary>
        /// Whether the element is an internal element that mirrors another one (its
        /// RefBaseSystemUnitPath names the master's ID).
        /// </summary>
        public static bool IsIEMirror(this XElement element)
            => element?.Name.LocalName == "InternalElement" && Mirrors.MasterID(element.Attribute("RefBaseSystemUnitPath")?.Value) != null;

        /// <summary>
        /// Whether the element is an internal element with the AutomationML Facet role.
        /// </summary>
        public static bool IsFacet(this XElement element) => element?.Name.LocalName == "InternalElement" && new AMLFacet(element).IsFacet;

        /// <summary>
        /// Whether the element belongs to a facet (an attribute or interface that a facet shows).
        /// </summary>
        public static bool IsFacetElement(this XElement element) => element?.Parent != null && element.Parent.IsFacet();

        /// <summary>
        /// Removes the element, and the internal links to it and its interfaces.
        /// </summary>
        public static void RemoveElement(this XElement element)
        {
            if (element.CreateCAEXWrapper() is { } wrapper) wrapper.Remove(true);
            else element.Remove();
        }
    }

    /// <summary>
    /// CAEX schema facts about XML elements.
    /// </summary>
    public static class XmlCAEXSchema
    {
        /// <summary>
        /// The name with the namespace of the element's schema.
        /// </summary>
        public static XName XName(XElement element, string localName) => element.Name.Namespace + localName;

        public static bool IsCAEXClass(XElement element, bool validateOnlyName = false) => element.IsCAEXClass(validateOnlyName);

        public static bool IsInstanceHierarchy(XElement element) => element?.Name.LocalName == "InstanceHierarchy";
    }
}
