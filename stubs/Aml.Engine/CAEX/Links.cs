// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;
using Aml.Engine.Services;
using Aml.Engine.Xml.Extensions;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// The objects an internal link connects: two interfaces and the objects that own them.
    /// </summary>
    public sealed record InternalLinkPartners(ExternalInterfaceType AInterface, ExternalInterfaceType BInterface, SystemUnitClassType ASystemUnitClass, SystemUnitClassType BSystemUnitClass);

    public partial class InternalLinkType
    {
        /// <summary>
        /// The interface that a partner reference names: by the interface's ID (CAEX 3.0) or by
        /// "ID of the owner:name of the interface" (CAEX 2.15).
        /// </summary>
        private ExternalInterfaceType Partner(string reference)
        {
            if (string.IsNullOrEmpty(reference) || Node.Document?.Root is not { } root) return null;
            int separator = reference.IndexOf(':');
            if (separator < 0)
                return root.Descendants(XName("ExternalInterface")).FirstOrDefault(e => e.Attribute("ID")?.Value == reference)?.CreateCAEXWrapper() as ExternalInterfaceType;
            var ownerId = reference.Substring(0, separator);
            var name = reference.Substring(separator + 1);
            var owner = root.DescendantsAndSelf().FirstOrDefault(e => e.Attribute("ID")?.Value == ownerId && e.Name.LocalName != "ExternalInterface");
            return owner?.Elements(XName("ExternalInterface")).FirstOrDefault(e => e.Attribute("Name")?.Value == name)?.CreateCAEXWrapper() as ExternalInterfaceType;
        }

        /// <summary>
        /// How the link names an interface: by its ID in CAEX 3.0, by "ID of its owner:name" in CAEX 2.15.
        /// </summary>
        private static string ReferenceTo(ExternalInterfaceType externalInterface)
            => externalInterface == null ? null : externalInterface.AssociatedObject is SystemUnitClassType owner ? owner.InternalLinkReferencePath(externalInterface) : externalInterface.ID;

        public ExternalInterfaceType AInterface
        {
            get => Partner(RefPartnerSideA);
            set => RefPartnerSideA = ReferenceTo(value);
        }

        public ExternalInterfaceType BInterface
        {
            get => Partner(RefPartnerSideB);
            set => RefPartnerSideB = ReferenceTo(value);
        }

        public SystemUnitClassType ASystemUnitClass => AInterface?.AssociatedObject as SystemUnitClassType;

        public SystemUnitClassType BSystemUnitClass => BInterface?.AssociatedObject as SystemUnitClassType;

        public InternalLinkPartners RelatedObjects => new(AInterface, BInterface, ASystemUnitClass, BSystemUnitClass);

        /// <summary>
        /// Links the two interfaces by a new internal link with the name, placed in the lowest
        /// object that holds both interfaces' owners (in the owner of the first, when there is none).
        /// </summary>
        public static InternalLinkType New_InternalLink(ExternalInterfaceType a, ExternalInterfaceType b, string name)
        {
            var ownerA = a?.AssociatedObject as SystemUnitClassType;
            var ownerB = b?.AssociatedObject as SystemUnitClassType;
            if (ownerA == null || ownerB == null) return null;
            var parent = ownerA.LowestCommonParent(ownerB) ?? ownerA;
            var link = parent.InternalLink.Append(name);
            link.RefPartnerSideA = ownerA.InternalLinkReferencePath(a);
            link.RefPartnerSideB = ownerB.InternalLinkReferencePath(b);
            return link;
        }
    }

    public partial class SystemUnitClassType
    {
        /// <summary>
        /// How an internal link names the interface of this object: by the interface's ID in
        /// CAEX 3.0, by "ID of this object:name of the interface" in CAEX 2.15.
        /// </summary>
        public string InternalLinkReferencePath(ExternalInterfaceType externalInterface)
            => this.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX3_0 && !string.IsNullOrEmpty(externalInterface.ID) ? externalInterface.ID : ID + ":" + externalInterface.Name;

        /// <summary>
        /// The nearest system unit or internal element that holds (or is) both objects.
        /// </summary>
        public SystemUnitClassType LowestCommonParent(SystemUnitClassType other)
        {
            if (other == null) return null;
            var otherLine = new HashSet<XElement>(other.Node.AncestorsAndSelf());
            return Node.AncestorsAndSelf().Where(otherLine.Contains).Select(e => e.CreateCAEXWrapper()).OfType<SystemUnitClassType>().FirstOrDefault();
        }

        /// <summary>
        /// The interfaces of the object with the interfaces nested in them.
        /// </summary>
        public IEnumerable<ExternalInterfaceType> ExternalInterfaceAndDescendants
            => ExternalInterface.SelectMany(e => e.Node.DescendantsAndSelf(XName("ExternalInterface"))).Select(e => e.CreateCAEXWrapper()).OfType<ExternalInterfaceType>();
    }

    public partial class ExternalInterfaceType
    {
        public IEnumerable<InternalLinkType> InternalLinksToInterface() => ServiceLocator.QueryService.InternalLinksToInterface(this);

        /// <summary>
        /// Whether an internal link connects the interface.
        /// </summary>
        public bool IsRelated() => InternalLinksToInterface().Any();

        /// <summary>
        /// The interfaces at the other ends of the interface's links.
        /// </summary>
        public IEnumerable<ExternalInterfaceType> RelatedExternalInterfaces()
            => InternalLinksToInterface().Select(l => Equals(l.AInterface) ? l.BInterface : l.AInterface).Where(i => i != null).Distinct();
    }
}
