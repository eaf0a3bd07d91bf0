/*
 * Property-grid view model for an InternalLink. It exposes the link's editable name and the
 * read-only names of its two partner interfaces and of the elements that own them. The indexer
 * returns validation text for the two interface columns by combining ValidateScope and
 * ValidateName. RaisePropertyChanged fans out a change of either partner reference to the display
 * properties derived from it, so the grid refreshes those rows too.
 */
#nullable enable
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Aml.Engine.CAEX;
using Infragistics.Controls.Editors;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    [System.ComponentModel.Description("InternalLink Attributes")]
    public class CAEXInternalLinkEditor : CAEXPropertyEditor
    {
        /// <summary>
        /// Null when the wrapped object is not an InternalLinkType.
        /// </summary>
        private InternalLinkType? Caex => CAEXObject as InternalLinkType;

        public override string? this[string columnName]
        {
            get
            {
                switch(columnName)
                {
                    // Checks run in order. A missing name first gives "ExternalInterface not
                    // found". If either side is unresolved, only the name check runs. Otherwise a
                    // non-empty scope error from ValidateScope(A, B) is returned, and ValidateName
                    // runs only when that error is empty.
                    case "PartnerInterfaceA":
                        if(string.IsNullOrEmpty(PartnerInterfaceA)) return "ExternalInterface not found";
                        if(Caex!.AInterface == null || Caex.BInterface == null) return ValidateName(Caex.AInterface, PartnerInterfaceA);
                        string errorA = ValidateScope(Caex.AInterface, Caex.BInterface);
                        return string.IsNullOrEmpty(errorA) ? ValidateName(Caex.AInterface, PartnerInterfaceA) : errorA;
                    // Side B uses the same order, with the arguments of the scope check swapped.
                    case "PartnerInterfaceB":
                        if(string.IsNullOrEmpty(PartnerInterfaceB)) return "ExternalInterface not found";
                        if(Caex!.AInterface == null || Caex.BInterface == null) return ValidateName(Caex.BInterface!, PartnerInterfaceB);
                        string errorB = ValidateScope(Caex.BInterface, Caex.AInterface);
                        return string.IsNullOrEmpty(errorB) ? ValidateName(Caex.BInterface, PartnerInterfaceB) : errorB;
                    default:
                        return base[columnName];
                }
            }
        }

        public CAEXInternalLinkEditor(PropertyEditorUpdater updater, InternalLinkType caex) : base(updater, caex)
        {
        }

        /// <summary>
        /// The parameterless constructor passes nothing to the base.
        /// </summary>
        public CAEXInternalLinkEditor()
        {

        }

        [Category("Relations")]
        [PropertySortOrder(0)]
        [Description("Assigned name of the InternalLink. This property is editable.")]
        public string Name
        {
            get => Caex!.Name;
            set => Caex!.Name = value;
        }

        /// <summary>
        /// Derived from the side's system unit class; null when that side has none.
        /// </summary>
        [Category("Relations")]
        [DisplayName("Element A")]
        [PropertySortOrder(1)]
        [Description("Related Instance. This is the owner of the Interface A. This property is read only, because it is derived from the associated Interface.")]
        [ReadOnly(true)]
        public string? PartnerElementA => Caex!.ASystemUnitClass?.Name;

        [Category("Relations")]
        [DisplayName("Element B")]
        [PropertySortOrder(3)]
        [Description("Related Instance. This is the owner of the Interface B. This property is read only, because it is derived from the associated Interface.")]
        [ReadOnly(true)]
        public string? PartnerElementB => Caex!.BSystemUnitClass?.Name;

        /// <summary>
        /// Null when interface A is unresolved, which makes the indexer report "ExternalInterface
        /// not found".
        /// </summary>
        [Category("Relations")]
        [DisplayName("Interface A")]
        [PropertySortOrder(2)]
        [Description("Related ExternalInterface. You can drop an ExternalInterface here, which is a descendant of the selected object. The relation will be updated, according to the dropped ExternalInterface. The drop interaction requires, that this view is switched to the non-reactive mode.")]
        [ReadOnly(true)]
        public string? PartnerInterfaceA => Caex!.AInterface?.Name;

        [Category("Relations")]
        [DisplayName("Interface B")]
        [PropertySortOrder(4)]
        [Description("Related ExternalInterface. You can drop an ExternalInterface here, which is a descendant of the selected object. The relation will be updated, according to the dropped ExternalInterface. The drop interaction requires, that this view is switched to the non-reactive mode.")]
        [ReadOnly(true)]
        public string? PartnerInterfaceB => Caex!.BInterface?.Name;


        protected override void Init()
        {
        }

        /// <summary>
        /// The given name is raised first. For example, a change of RefPartnerSideA then also
        /// notifies PartnerElementA and PartnerInterfaceA. The extra names are sent through the
        /// base method directly, so they do not pass through this switch again.
        /// </summary>
        public override void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
        {
            base.RaisePropertyChanged(propertyName);
            switch(propertyName)
            {
                case "RefPartnerSideA":
                    base.RaisePropertyChanged(nameof(PartnerElementA));
                    base.RaisePropertyChanged(nameof(PartnerInterfaceA));
                    break;
                case "RefPartnerSideB":
                    base.RaisePropertyChanged(nameof(PartnerElementB));
                    base.RaisePropertyChanged(nameof(PartnerInterfaceB));
                    break;
            }
        }

        /// <summary>
        /// The fixed label is used wherever the editor is shown as text.
        /// </summary>
        public override string ToString()
        {
            return "InternalLink";
        }
    }
}
