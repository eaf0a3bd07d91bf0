/*
 * Property grid editor for the writer header metadata of a CAEX document, editing one
 * MetaInformation value. Each displayed property reads a single field from Value. To change a
 * field, it takes Value, sets that field and passes the object to SetValue. When the whole value
 * changes, ValueChanged raises change notifications for every displayed field so the grid
 * refreshes together. PropertySortOrder attributes set the display order: writer ID first, then
 * name, project ID, project title, release, version, vendor, vendor URL, and the last writing date
 * last. This order differs from the order of the declarations.
 */
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Linq;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    /// <summary>
    /// Type CAEXWriterHeaderEditor
    /// Use in type AdditionalInformationType
    /// Element CAEXDocument/AdditionalInformation/WriterHeader
    /// </summary>
    public class CAEXWriterHeaderEditor : CAEXValueEditor<MetaInformation>
    {

        /// <summary>
        /// A new empty MetaInformation is created on every read, so callers never share the default
        /// instance.
        /// </summary>
        public override MetaInformation DefaultValue { get { return new MetaInformation(); } }
        #region Constructors
        /// <summary>
        /// The converter is assigned after the base constructor has run with the element.
        /// </summary>
        public CAEXWriterHeaderEditor(XElement element, ValueSequence<MetaInformation>.ElementValueConverter<MetaInformation> valueConverter) : base(element)
        {
            ValueConverter = valueConverter;
        }

        /// <summary>
        /// Leaves ValueConverter unset.
        /// </summary>
        public CAEXWriterHeaderEditor()
        {
        }
        #endregion


        #region Properties
        [Infragistics.Controls.Editors.PropertySortOrder(9)]
        [DisplayName("Last writing date")]
        [Description("Date and time of the creation of the CAEX document.")]
        public DateTime LastWritingDateTime
        {
            // The stored string is parsed with Unspecified mode, so no time zone adjustment is
            // applied.
            get { return XmlConvert.ToDateTime(Value.LastWritingDateTime, XmlDateTimeSerializationMode.Unspecified); }
            set
            {
                // Every field setter follows this pattern: take the current value, change one
                // field and pass it to SetValue so the change goes through the base editor.
                MetaInformation tmp = Value;
                // Written with the same Unspecified mode as the getter, so a read after a write
                // returns the same clock time.
                tmp.LastWritingDateTime = XmlConvert.ToString(value, XmlDateTimeSerializationMode.Unspecified);
                SetValue(tmp);
            }
        }

        /// <summary>
        /// The standard value is the editor's own metadata, taken from
        /// MetaDataInformationViewModel.
        /// </summary>
        public override MetaInformation StandardValue => MetaDataInformationViewModel.EditorMetaInformation;

        /// <summary>
        /// Hidden from the grid, so only the individual writer fields are shown. Reads and writes
        /// go straight through to the base class.
        /// </summary>
        [Browsable(false)]
        public override MetaInformation Value
        {
            get => base.Value;
            set => base.Value = value;
        }

        [Infragistics.Controls.Editors.PropertySortOrder(1)]
        [DisplayName("Writer ID")]
        [Description("Unique identifier of the origin of the CAEX document, e.g. a unique identifier of a source engineering tool or an exporter software. The ID shall not change even if the origin gets renamed.")]
        public string WriterID
        {
            get { return Value.WriterID; }
            set
            {
                MetaInformation tmp = Value;
                tmp.WriterID = value;
                SetValue(tmp);
            }
        }

        [Infragistics.Controls.Editors.PropertySortOrder(2)]
        [DisplayName("Writer name")]
        [Description("Name of the origin of the CAEX document, e.g. the source engineering tool or an exporter software.")]
        public string WriterName
        {
            get { return Value.WriterName; }
            set
            {
                MetaInformation tmp = Value;
                tmp.WriterName = value;
                SetValue(tmp);
            }
        }

        [Infragistics.Controls.Editors.PropertySortOrder(3)]
        [DisplayName("Project ID")]
        [Description("A unique identifier of the corresponding source project.")]
        public string WriterProjectID
        {
            get { return Value.WriterProjectID; }
            set
            {
                MetaInformation tmp = Value;
                tmp.WriterProjectID = value;
                SetValue(tmp);
            }
        }

        [Infragistics.Controls.Editors.PropertySortOrder(4)]
        [DisplayName("Project title")]
        [Description("The title of the corresponding source project.")]
        public string WriterProjectTitle
        {
            get { return Value.WriterProjectTitle; }
            set
            {
                MetaInformation tmp = Value;
                tmp.WriterProjectTitle = value;
                SetValue(tmp);
            }
        }

        [Infragistics.Controls.Editors.PropertySortOrder(5)]
        [DisplayName("Release")]
        [Description("Release information of the origin of the CAEX document, e.g. the release version of the source engineering tool or the exporter software.")]
        public string WriterRelease
        {
            get { return Value.WriterRelease; }
            set
            {
                MetaInformation tmp = Value;
                tmp.WriterRelease = value;
                SetValue(tmp);
            }
        }

        [Infragistics.Controls.Editors.PropertySortOrder(7)]
        [DisplayName("Vendor")]
        [Description("The vendor of the data source of the CAEX document.")]
        public string WriterVendor
        {
            get { return Value.WriterVendor; }
            set
            {
                MetaInformation tmp = Value;
                tmp.WriterVendor = value;
                SetValue(tmp);
            }
        }

        [Infragistics.Controls.Editors.PropertySortOrder(8)]
        [DisplayName("Vendor URL")]
        [Description("The vendors URL of the data source of the CAEX document.")]
        public string WriterVendorURL
        {
            get { return Value.WriterVendorURL; }
            set
            {
                MetaInformation tmp = Value;
                tmp.WriterVendorURL = value;

                SetValue(tmp);
            }
        }

        [Infragistics.Controls.Editors.PropertySortOrder(6)]
        [DisplayName("Version")]
        [Description("Version of the origin of the CAEX document, e.g. the version of the source engineering tool or the exporter software.")]
        public string WriterVersion
        {
            get { return Value.WriterVersion; }
            set
            {
                MetaInformation tmp = Value;
                tmp.WriterVersion = value;
                SetValue(tmp);
            }
        }
        #endregion
        public override string ToString()
        {
            return "Writer header";
        }
        /// <summary>
        /// The base notification runs first, then the nine displayed properties are raised. A
        /// property added to this class also needs a line here, or the grid will not refresh it
        /// when Value is replaced.
        /// </summary>
        protected override void ValueChanged()
        {            
            base.ValueChanged();
            RaisePropertyChanged("WriterID");
            RaisePropertyChanged("WriterName");
            RaisePropertyChanged("WriterProjectID");
            RaisePropertyChanged("WriterProjectTitle");
            RaisePropertyChanged("WriterRelease");
            RaisePropertyChanged("WriterVendor");
            RaisePropertyChanged("WriterVendorURL");
            RaisePropertyChanged("WriterVersion");
            RaisePropertyChanged("LastWritingDateTime");
        }
    }
}
