/*
 * Exposes the internal links stored directly on a selected SystemUnitClassType as one editable
 * sequence in the property grid. The constructor builds the sequence editor right away and raises
 * a change notification. The nested converter takes its display text from the owning editor's
 * element name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Aml.Engine.CAEX;
using Aml.Engine.Services;
using Infragistics.Controls.Editors;


namespace Aml.Editor.ViewModels.PropertyEditor
{
    [CategorySortOrder("Instance-Instance", 40)]
    public class CAEXAttachedInternalLinksEditor : CAEXPropertyEditor
    {
        public CAEXAttachedInternalLinksEditor(CAEXObject caex, HashSet<(XElement Element, string ExpansionPath)> expansions) : base(new PropertyEditorUpdater(expansions),caex)
        {
            MakeAttachement();
            IsExpanded = true;
        }

        protected override void Init()
        {}

        void MakeAttachement()
        {
            // Reset first so that a non-SystemUnitClassType leaves both properties null.
            AttachedElement = null;
            InternalLinks = null;
           
            
            if (CAEXObject is SystemUnitClassType suc)
            {
                AttachedElement = suc;

                // Wraps only the element's own InternalLink children, not its descendants' links.
                InternalLinks = new CAEXInternalLinksSequenceEditor(this,Updater, suc.InternalLink){IsExpanded=true};
            }
            
            RaisePropertyChanged(nameof(InternalLinks));
        }

        [Browsable(false)]
        public SystemUnitClassType? AttachedElement { get; private set; }


        public class InternalLinkTypeConverter : TypeConverter
        {
            public override object? ConvertTo(ITypeDescriptorContext? context, System.Globalization.CultureInfo? culture, object? value, Type? destinationType)
            {
                // Finds the display name through the sequence editor's Editor back-reference. Any
                // other value, or an editor owned by another type, shows nothing.
                return value is CAEXInternalLinksSequenceEditor collectionEditor ? 
                    collectionEditor.Editor is CAEXAttachedInternalLinksEditor an
                        ? an.Name: null
                    : null;
            }
        }
        
        [CategoryAttribute("Instance-Instance"), DisplayName("Assigned internal links")]
        [Description("All Internal Links which are assigned to the selected object. The selected object is the lowest common parent of the related instances. Adding new InternalLinks to the list is possible. The related instances can be defined per Drag 'n Drop.")]
        [TypeConverter(typeof(InternalLinkTypeConverter))]
        [Browsable(true)]
        public CAEXInternalLinksSequenceEditor InternalLinks { get; private set; }

        [Browsable(false)]
        public string? Name => AttachedElement?.Name;
    }
}
