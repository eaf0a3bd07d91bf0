/*
 * Presents a document version entry as two editable string properties, Document ID and Version,
 * ordered first and second in a property grid. Both read from the wrapped Value. Both write by
 * taking the current Value, changing one field and handing the whole value to SetValue. When the
 * base reports a value change, ValueChanged re-announces both properties so bound views show the
 * new fields. The element-and-converter constructor stores the converter in ValueConverter, while
 * the parameterless one leaves it unset.
 */
using System.ComponentModel;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Infragistics.Controls.Editors;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class CAEXDocumentVersionEditor : CAEXValueEditor<DocumentVersionInformation>
    {
        #region Overrides of OverviewItemBase

        public override string ToString()
        {
            return "Document version";
        }

        #endregion

        protected override void ValueChanged()
        {
            base.ValueChanged();
            RaisePropertyChanged(nameof(DocumentIdentifier));
            RaisePropertyChanged(nameof(Version));
        }

        public CAEXDocumentVersionEditor(System.Xml.Linq.XElement element,
            ValueSequence<DocumentVersionInformation>.ElementValueConverter<DocumentVersionInformation> valueConverter) :
            base(element)
        {
            ValueConverter = valueConverter;
        }

        public CAEXDocumentVersionEditor()
        {
        }

        /// <summary>
        /// Each read builds a new empty instance, so callers never share one default object.
        /// </summary>
        public override DocumentVersionInformation DefaultValue => new DocumentVersionInformation();

        [PropertySortOrder(1)]
        [DisplayName("Document ID")]
        [Description(
            "The 'DocumentIdentifier' defines the name of the referenced document. The identifier and version are defined in the referenced document.")]
        public string DocumentIdentifier
        {
            get => Value.DocumentIdentifier;
            // The other field is carried over as it was; only DocumentIdentifier changes before
            // the value goes to SetValue.
            set
            {
                var docInfo = Value;
                docInfo.DocumentIdentifier = value;
                SetValue(docInfo);
            }
        }

        /// <summary>
        /// Hidden from the grid so only the two fields show; the new modifier just passes through
        /// to the base Value.
        /// </summary>
        [Browsable(false)]
        public new DocumentVersionInformation Value
        {
            get => base.Value;
            set => base.Value = value;
        }


        [PropertySortOrder(2)]
        [DisplayName("Version")]
        [Description(
            "The 'Version' defines the version range of the referenced document. The version shall be defined in the referenced document. The version number shall have three numbers separated by '.'.")]
        public string Version
        {
            get => Value.Version;
            set
            {
                var docInfo = Value;
                docInfo.Version = value;
                SetValue(docInfo);
            }
        }
    }
}
