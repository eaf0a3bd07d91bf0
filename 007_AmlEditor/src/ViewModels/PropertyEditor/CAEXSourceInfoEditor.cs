/*
 * Presents one SourceDocumentInformation entry as nine property-grid rows that read and write
 * straight through to the wrapped element. Every property goes through Caex, which re-casts
 * CAEXObject on each access, so there is no local copy to keep in sync. The PropertySortOrder
 * numbers 1 to 9, not the order of declaration, set the row sequence.
 */
using Aml.Engine.CAEX;
using Infragistics.Controls.Editors;
using System;
using System.ComponentModel;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class CAEXSourceInfoEditor : CAEXPropertyEditor
    {

        /// <summary>
        /// Null when the wrapped object is not a SourceDocumentInformationType.
        /// </summary>
        private SourceDocumentInformationType Caex
        {
            get
            {
                return CAEXObject as SourceDocumentInformationType;
            }
        }


        /// <summary>
        /// Overridden with no body, so this editor does no extra setup there.
        /// </summary>
        protected override void Init() { }

        public override string ToString()
        {
            return "Source document information";
        }

        /// <summary>
        /// Parameterless form; the property getters need CAEXObject to be set before use, since
        /// Caex is cast from it.
        /// </summary>
        public CAEXSourceInfoEditor() : base() { }

        /// <summary>
        /// Wraps the given source information element and passes the updater to the base editor.
        /// </summary>
        public CAEXSourceInfoEditor(PropertyEditorUpdater updater, SourceDocumentInformationType information) : base(updater, information) { }


        /// <summary>
        /// Ranked last (9) although it is declared first.
        /// </summary>
        [PropertySortOrderAttribute(9)]
        [DisplayName("Last writing date")]
        [Description("Required: Date and time of the creation of the CAEX document.")]
        public DateTime LastWritingDateTime
        {
            get
            {
                // Getter and setter forward to the element's DateTime property, with no conversion
                // or validation in this editor.
                return Caex.LastWritingDateTime;
            }
            set
            {
                Caex.LastWritingDateTime = value;
            }
        }


        /// <summary>
        /// Ranked first (1), followed by OriginName (2).
        /// </summary>
        [PropertySortOrderAttribute(1)]
        [DisplayName("Origin ID")]
        [Description("Required: Unique identifier of the origin of the CAEX document, e.g. a unique identifier of a source engineering tool or an exporter software. The ID shall not change even if the origin gets renamed.")]
        public string OriginID
        {
            get
            {
                return Caex.OriginID;
            }
            set
            {
                Caex.OriginID = value;
            }
        }


        [PropertySortOrderAttribute(2)]
        [DisplayName("Origin Name")]
        [Description("Required: Name of the origin of the CAEX document, e.g. the source engineering tool or an exporter software.")]
        public string OriginName
        {
            get
            {
                return Caex.OriginName;
            }
            set
            {
                Caex.OriginName = value;
            }
        }


        /// <summary>
        /// Project ID and title take places 3 and 4, between the origin name and the release.
        /// </summary>
        [PropertySortOrderAttribute(3)]
        [DisplayName("Project ID")]
        [Description("Optional: a unique identifier of the corresponding source project.")]
        public string OriginProjectID
        {
            get
            {
                return Caex.OriginProjectID;
            }
            set
            {
                Caex.OriginProjectID = value;
            }
        }

        [PropertySortOrderAttribute(4)]
        [DisplayName("Project title")]
        [Description("Optional: the title of the corresponding source project.")]
        public string OriginProjectTitle
        {
            get
            {
                return Caex.OriginProjectTitle;
            }
            set
            {
                Caex.OriginProjectTitle = value;
            }
        }

        /// <summary>
        /// Release (5) comes before Version (6), which is declared last, then Vendor (7) and Vendor
        /// URL (8).
        /// </summary>
        [PropertySortOrderAttribute(5)]
        [DisplayName("Release")]
        [Description("Optional: release information of the origin of the CAEX document, e.g. the release version of the source engineering tool or the exporter software.")]
        public string OriginRelease
        {
            get
            {
                return Caex.OriginRelease;
            }
            set
            {
                Caex.OriginRelease = value;
            }
        }

        /// <summary>
        /// The vendor fields, like every property here, are forwarded without validation in this
        /// editor.
        /// </summary>
        [PropertySortOrderAttribute(7)]
        [DisplayName("Vendor")]
        [Description("Optional: the vendor of the data source of the CAEX document.")]
        public string OriginVendor
        {
            get
            {
                return Caex.OriginVendor;
            }
            set
            {
                Caex.OriginVendor = value;
            }
        }

        [PropertySortOrderAttribute(8)]
        [DisplayName("Vendor URL")]
        [Description("Optional: the vendors URL of the data source of the CAEX document.")]
        public string OriginVendorURL
        {
            get
            {
                return Caex.OriginVendorURL;
            }
            set
            {
                Caex.OriginVendorURL = value;
            }
        }


        /// <summary>
        /// Placed sixth although it is declared last in the class.
        /// </summary>
        [PropertySortOrderAttribute(6)]
        [DisplayName("Version")]
        [Description("Required: Version of the origin of the CAEX document, e.g. the version of the source engineering tool or the exporter software.")]
        public string OriginVersion
        {
            get
            {
                return Caex.OriginVersion;
            }
            set
            {
                Caex.OriginVersion = value;
            }
        }
    }
}
