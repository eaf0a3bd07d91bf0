/*
 * Builds a read-only property-grid entry that lists internal links, grouped per owning element, as
 * one collection editor. One mode gathers the links held by the selected object and its
 * descendants. The other mode, for a SystemUnitClassType, scans the whole CAEX file for elements
 * whose links point at the selected object, keeping only those links. Both modes set the shared
 * static Name and raise a change notification for InternalLinkSequences.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Services;
using Aml.Engine.XML;
using Infragistics.Controls.Editors;


namespace Aml.Editor.ViewModels.PropertyEditor
{
    [CategorySortOrder("Instance-Instance", 40)]
    public class CAEXAttachedInternalLinksCollectionEditor : CAEXPropertyEditor
    {
        public CAEXAttachedInternalLinksCollectionEditor(CAEXBasicObject caex, HashSet<(XElement Element, string ExpansionPath)> expansions) 
            : base(new PropertyEditorUpdater(expansions), caex)
        {
            MakeAttachement();
            IsExpanded = true;
        }

        /// <summary>
        /// A call with only two arguments binds to the constructor above, so this overload runs
        /// only when isToSelf is passed explicitly.
        /// </summary>
        public CAEXAttachedInternalLinksCollectionEditor(CAEXBasicObject caex, HashSet<(XElement Element, string ExpansionPath)> expansions,bool isToSelf = false) 
            : base(new PropertyEditorUpdater(expansions), caex)
        {
            if (isToSelf) MakeAttachementToSelf();
            else MakeAttachement();
            IsExpanded = true;
        }

        protected override void Init()
        { }

        void MakeAttachement()
        {
            // Cleared first so that an object that does not qualify ends with a null collection
            // rather than a stale one.
            InternalLinkSequences = null;
            if (CAEXObject is CAEXBasicObject co)
            {
                // Each returned element becomes one sequence editor over its own InternalLink
                // children; null entries are dropped first.
                var links = ServiceLocator.QueryService.AllElementsWithInternalLinks(co);
                InternalLinkSequences = new CAEXInternalLinkSequenceCollectionEditor(links.Where(x=>x != null).Select(e => new CAEXInternalLinksSequenceEditor(this,Updater, e.InternalLink))){IsExpanded=true};
            }
             // Name is static, so every call overwrites the text that all instances display
             // through the converter.
             Name = CAEXObject?.TagName;
            RaisePropertyChanged(nameof(InternalLinkSequences));
        }

        internal void MakeAttachementToSelf()
        {
            InternalLinkSequences = null;
            // Only a SystemUnitClassType has IDs and interfaces that the predicates can match; any
            // other object leaves InternalLinkSequences null.
            if (CAEXObject is CAEXBasicObject basic && basic is SystemUnitClassType)
            {
                GetRelevantElementWithRelevantInternallinks(basic);
            }
            Name = CAEXObject?.TagName;
            RaisePropertyChanged(nameof(InternalLinkSequences));
        }

        internal void GetRelevantElementWithRelevantInternallinks(CAEXBasicObject basic)
        {
            // Two filters are used: one chooses which elements to show, and the other chooses
            // which of their links to keep.
            var hasRelevantLink = GetPredicateHasRelevantLink(basic);
            var isRelevantLink = GetPredicateIsRelevantLink(basic);

            var caexFile = basic.CAEXFile();
            // The search covers the whole file, not just the subtree, because links referring to
            // the selected object can sit in any ancestor or unrelated element.
            var links = ServiceLocator.QueryService.AllElementsWithInternalLinks(caexFile)
                .Where(e => e != null && hasRelevantLink(e)); 

            var relevantElementAndRelevantInternalLinks = SelectRelevantLinks(links, isRelevantLink);
            InternalLinkSequences = new CAEXInternalLinkSequenceCollectionEditor(relevantElementAndRelevantInternalLinks){IsExpanded = true};
        }

        internal IEnumerable<CAEXInternalLinksSequenceEditor> SelectRelevantLinks(IEnumerable<SystemUnitClassType> relevantElements, Predicate<XElement> isRelevantLink)
        {
            // Each element's InternalLink children are read through a sequence filtered by
            // isRelevantLink, so only matching links appear, not the element's full list.
            return relevantElements.Select(
                eachElement => new CAEXInternalLinksSequenceEditor(
                    this, Updater,
                    new CAEXSequenceOfCAEXObjects<InternalLinkType>(
                        eachElement?.Node , "InternalLink",
                        InternalLinkType.Constructor, isRelevantLink)));
        }

        internal static Predicate<XElement> GetPredicateIsRelevantLink(CAEXBasicObject basic) 
            => linkNode =>
            {
                if (basic is not SystemUnitClassType suc) return false;
                // Under CAEX 2.15 a link side is written as "ID:interface", so the part before ':'
                // is compared with the class ID. For example, "abc:port1" yields "abc". A null ID
                // compares as "none".
                switch (basic.CAEXDocument?.Schema)
                {
                    case CAEXDocument.CAEXSchema.CAEX2_15:
                        return linkNode.Attributes().Where(i=>i.Name != "Name").Select(i=>i.Value).ToList().Select(i=>i.Split(':')[0]).ToList().Contains(suc.ID ?? "none");
                    case CAEXDocument.CAEXSchema.CAEX3_0:
                        // Under CAEX 3.0 a link side holds an interface ID directly. A link
                        // matches when any non-Name attribute value equals the ID of one of the
                        // selected object's interfaces or their descendants.
                        var attributes = linkNode.Attributes().Where(i=>i.Name != "Name").Select(i=>i.Value).ToList();
                        return suc.ExternalInterfaceAndDescendants.Select(i=>i.ID).ToList().Intersect(attributes).Any();

                }
                // Any other or unknown schema matches nothing.
                return false;
            };

        internal static Predicate<SystemUnitClassType> GetPredicateHasRelevantLink(CAEXBasicObject basic) 
            => suc =>
            {
                if (basic is not SystemUnitClassType bsuc) return false;
                switch (basic.CAEXDocument?.Schema)
                {
                    case CAEXDocument.CAEXSchema.CAEX2_15:
                        // This is the element-level counterpart of the link predicate: the
                        // candidate suc is kept if either partner side of any of its links refers
                        // to the selected object's ID. A null side yields null and matches no ID.
                        return suc.InternalLink.SelectMany(link => new List<string> { link.RefPartnerSideA, link.RefPartnerSideB }).ToList().Select(i => i?.Split(':').FirstOrDefault()).ToList().Contains(bsuc.ID ?? "none");
                    case CAEXDocument.CAEXSchema.CAEX3_0:
                        List<string> only = bsuc.ExternalInterfaceAndDescendants.Select(i=>i?.ID).ToList();
                            List<string> intersection =suc.InternalLink.SelectMany(link => new List<string> { link.RefPartnerSideA, link.RefPartnerSideB }).ToList();
                        // Under CAEX 3.0 the raw partner-side values are intersected with the
                        // selected object's interface IDs, with no splitting.
                        return only.Intersect(intersection).Any();

                }
                return false;
            };


        public class InternalLinkTypeConverter : TypeConverter
        {
            public override object? ConvertTo(ITypeDescriptorContext? context, System.Globalization.CultureInfo? culture, object? value, Type? destinationType)
            {
                // Ignores the value and always shows the static Name.
                return Name;
            }
        }

        [CategoryAttribute("Instance-Instance"), DisplayName("All internal link assignments")]
        [Description("All Internal Links which are assigned to the selected object and all its descendants.")]
        [TypeConverter(typeof(InternalLinkTypeConverter))]
        [ReadOnly(true)]
        [Browsable(true)]
        public CAEXInternalLinkSequenceCollectionEditor InternalLinkSequences { get; private set; }

        static string Name { get; set; }
    }

    
}
