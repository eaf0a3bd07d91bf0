/*
 * Backs the property grid for the root CAEX file of the open document. It groups document data,
 * container, externals, source information and statistics into ordered categories. The constructor
 * and ChangeFileProperties both go through InitializeProperties, which builds fresh sequence
 * editors for external references, source information, writer header and document versions from
 * the current file. Property change notifications tell the grid which values to reread.
 * CalculateStatistics fills the read-only counters on a worker task. IsVisible shows either writer
 * information or source document information, depending on the CAEX schema. Changing FileName also
 * moves the main view model's file path, or the container part URI when a container is open.
 */
using Infragistics.Controls.Editors;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Services;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.Dialogs;
using Aml.Engine.AmlObjects;
using Aml.Engine.AmlObjects.Extensions;
using Aml.Editor.ViewModels.EditorViewModels;
using System.Windows;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    /// <summary>
    /// Lower numbers put a category higher in the grid, so Document comes first and Statistics
    /// last.
    /// </summary>
    [CategorySortOrder("Document", 10)]
    [CategorySortOrder("Container", 15)]
    [CategorySortOrder("Source", 20)]
    [CategorySortOrder("Externals", 30)]
    [CategorySortOrder("Statistics", 40)]
    public class CAEXFileEditor : CAEXPropertyEditor
    {
        /// <summary>
        /// Holds the container editor; it stays null when no container is open or when an assigned
        /// editor carries no AMLContainer.
        /// </summary>
        AMLContainerEditor _automationMLContainer;

        #region Private Methods

        /// <summary>
        /// Evaluates to null when the wrapped object is not a CAEXFileType.
        /// </summary>
        CAEXFileType CaexFile => CAEXObject as CAEXFileType;

        /// <summary>
        /// Replaces all four child editors each time it is called, so any reference to an earlier
        /// editor no longer reflects the grid. The writer header and document versions are read
        /// through the AMLFile view of the same file. Only the external reference editor's
        /// collection changes are forwarded to this object.
        /// </summary>
        void InitializeProperties(CAEXFileType caex)
        {
            this.ExternalReferences = new CAEXExternalReferenceSequenceEditor(this, Updater, caex.ExternalReference);
            this.SourceDocumentInformation = new CAEXSourceInfoSequenceEditor(this, Updater, caex.SourceDocumentInformation);
            this.WriterInformation = new CAEXSequenceOfMetaDataEditor(Updater, caex.AMLFile().WriterHeader);
            this.DocumentVersions = new CAEXSequenceOfDocumentVersionEditor(Updater, caex.AMLFile().DocumentVersion);

            ExternalReferences.CollectionChanged += ExternalReferences_CollectionChanged;
            RaisePropertyChanged("FileName");
        
        }
        /// <summary>
        /// Points the editor at another file object, or reinitialises it for the same one.
        /// CAEXObject is only replaced when the new file is not Equal to the current one. After the
        /// child editors are rebuilt, each displayed property raises a change so the grid rereads
        /// every value.
        /// </summary>
        internal void ChangeFileProperties(CAEXFileType caex)
        {
            if (CAEXObject == null || !CAEXObject.Equals(caex))
            {
                CAEXObject = caex;
            }
            InitializeProperties(caex);
            RaisePropertyChanged("FileName");
            RaisePropertyChanged("AutomationMLVersion");
            RaisePropertyChanged("SchemaVersion");
            RaisePropertyChanged("ExternalReferences");
            RaisePropertyChanged("SourceDocumentInformation");
            RaisePropertyChanged("WriterInformation");
            RaisePropertyChanged("DocumentVersions");
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a fresh PropertyEditorUpdater from the expansion set, so the grid can restore
        /// which XML nodes were expanded. Editor is assigned only after InitializeProperties, so
        /// child editors built there cannot see it yet.
        /// </summary>
        public CAEXFileEditor(CAEXFileEditorViewModel editorViewModel,CAEXFileType caex, HashSet<(XElement xml, string dotNetPath)> expansions) : base(new PropertyEditorUpdater(expansions), caex)
        {
            InitializeProperties(caex);
            this.Editor = editorViewModel;
        }

        /// <summary>
        /// Raises a change for the whole ExternalReferences property so the grid redraws the row
        /// whenever a reference is added or removed.
        /// </summary>
        void ExternalReferences_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("ExternalReferences");

        }

        #endregion

        /// <summary>
        /// CAEX 3.0 documents store writer headers instead of source document information, so
        /// exactly one of the two rows is shown. Every other property defers to the base rule.
        /// </summary>
        internal override bool IsVisible(string propertyName)
        {
            switch (propertyName)
            {
                case "WriterInformation":
                    return CAEXObject.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX3_0;
                case "SourceDocumentInformation":
                    return CAEXObject.CAEXSchema() != CAEXDocument.CAEXSchema.CAEX3_0;
                default:
                    return base.IsVisible(propertyName);
            }
        }

        #region public properties

        /// <summary>
        /// Provides the possibility to edit or remove all available additional meta data that can be defined as a part of a CAEX document.
        /// </summary>
        [Browsable(false)]
        public ValueSequence<string> GenericAdditionalInformationEditable
        {
            // A new sequence is built on every read. It covers the AdditionalInformation children
            // of the file node that IsGenericAdditionalInformation accepts, and edits go straight
            // to that XML.
            get
            {
                return new ValueSequence<string>(CaexFile.Node, "AdditionalInformation",
                    e => CaexFile.AMLFile().IsGenericAdditionalInformation(e));
            }
        }

        /// <summary>
        /// Registers the statistic service, reads eleven counts from it and raises a change for
        /// each counter, then checks the object limit, all on a worker thread via
        /// Task.Factory.StartNew. UnRegister closes the sequence, so nothing else in the task may
        /// run after it. Callers that await this method get the counters filled before it
        /// completes.
        /// </summary>
        internal async Task CalculateStatistics()
        {
            await Task.Factory.StartNew(() =>
            {

                var s = CAEXFileStatisticService.Register();
                this.InternalElementCount = s.NumberOfInternalElements(CaexFile);
                this.SystemUnitClassCount = s.NumberOfSystemUnitClasses(CaexFile);
                this.SystemUnitClassReference = s.NumberOfSystemUnitClassReferences(CaexFile);
                this.RoleClassCount = s.NumberOfRoleClasses(CaexFile);
                this.RoleClassReference = s.NumberOfRoleClassReferences(CaexFile);
                this.AttributeCount = s.NumberOfAttributes(CaexFile);
                this.AttributeTypeCount = s.NumberOfAttributeTypes(CaexFile);
                this.AttributeTypeReference = s.NumberOfAttributeTypeReferences(CaexFile);
                this.InterfaceClassCount = s.NumberOfInterfaceClasses(CaexFile);
                this.InterfaceInstance = s.NumberOfInterfaceInstances(CaexFile);
                this.InternalLinks = s.NumberOfLinks(CaexFile);

                this.RaisePropertyChanged("InternalElementCount");
                this.RaisePropertyChanged("SystemUnitClassCount");
                this.RaisePropertyChanged("SystemUnitClassReference");
                this.RaisePropertyChanged("RoleClassCount");
                this.RaisePropertyChanged("RoleClassReference");
                this.RaisePropertyChanged("AttributeCount");
                this.RaisePropertyChanged("AttributeTypeCount");
                this.RaisePropertyChanged("AttributeTypeReference");
                this.RaisePropertyChanged("InterfaceClassCount");
                this.RaisePropertyChanged("InterfaceInstance");
                this.RaisePropertyChanged("InternalLinks");
                // When MainViewModel reports that the counted objects exceed its limit, its
                // explanatory text is shown as a warning before the service is unregistered.
                if (MainViewModel.Instance.ObjectLimitReached(s, out string info))
                {
                    MessageBox.Show(info, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                CAEXFileStatisticService.UnRegister();
            });

        }

        #endregion

        protected override void Init()
        {
            
        }

        #region public properties

        [PropertySortOrder(15)]
        [Browsable(true)]
        [DefaultValue(null)]
        [DisplayName("AutomationML container")]
        [Category("Container")]
        [Description("A complete AutomationML project can be stored by using an AutomationML Container. In doing so, all relevant files resp. all files, that are not centrally available, can be stored in an ECMA OPC archive as one package. For more details please refer to the document 'BPR Container, V 1.0.0'.")]
        public AMLContainerEditor AutomationMLContainer
        {
            get { return _automationMLContainer; }
            // Assigning the same value does nothing. Assigning null first disposes the current
            // container package and then clears the field. A new editor is expanded in the grid,
            // but one without an AMLContainer is dropped, so the property reads null afterwards.
            // MainViewModel also raises IsContainer, because that flag depends on this property.
            set
            {
                if(_automationMLContainer == value)return;
                if (value == null)
                {
                    AutomationMLContainer?.AMLContainer?.Dispose();
                }
                _automationMLContainer = value;
                if (_automationMLContainer != null)
                {
                    _automationMLContainer.IsExpanded = true;
                    if (_automationMLContainer.AMLContainer == null) _automationMLContainer = null;
                }
                RaisePropertyChanged("AutomationMLContainer");
                MainViewModel.Instance.RaisePropertyChanged("IsContainer");
            }
        }

        /// <summary>
        /// parameter which specifies the version of AutomationML that has been followed
        /// </summary> 
        [Category("Document")]
        [DescriptionAttribute("Each AML XML document shall store the underlying AML version. It shall be 2.0 if the document corresponds to the document 'WP Arch, V 2.0.0'. The version number is set to 2.1 for documents, based on CAEX 3.0, as published in 'Whitepaper AutomationML Edition 2.1'.")]
        [PropertySortOrder(2)]
        [ReadOnly(true)]
        [DisplayNameAttribute("AutomationML version")]
        public string AutomationMLVersion => new AMLFile(this.CaexFile.Node).AutomationMLVersion;


        /// <summary>
        /// sequence of elements with information about the AML version, and documents referenced as recommended application practice that was followed..
        /// </summary> 
        [Browsable(true)]
        [Category("Document")]
        [PropertySortOrder(5)]
        [System.ComponentModel.TypeConverter(typeof(DocumentVersionConverter))]
        [DisplayNameAttribute("Document versions")]
        [Description("A lot of different documents like best practice and application recommendations, white-papers etc. have been published by the AutomationML society. Referencing the used documents in the AML file can help to interpret the data.")]
        public CAEXSequenceOfDocumentVersionEditor DocumentVersions { get; set; }

        /// <summary>
        /// Ignores the value and the target type and always returns the same label, so the grid
        /// shows this text in the collapsed row instead of the collection's contents.
        /// </summary>
        public class DocumentVersionConverter : TypeConverter
        {
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                return "Document version collection";
            }
        }

        /// <summary>
        /// Set by InitializeProperties and replaced with a new editor on each ChangeFileProperties
        /// call.
        /// </summary>
        [Category("Externals")]
        [PropertySortOrderAttribute(30)]
        [System.ComponentModel.TypeConverter(typeof(ExternalsTypeConverter))]
        [DisplayName("External references")]
        [DescriptionAttribute("Container element for the alias definition of external CAEX files.")]
        public CAEXExternalReferenceSequenceEditor ExternalReferences { get; set; }

        /// <summary>
        /// Gives the external reference row a fixed summary text, whatever the collection contains.
        /// </summary>
        public class ExternalsTypeConverter : TypeConverter
        {
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, 
                object value, Type destinationType)
            {
                return "External reference collection";
            }
        }

        #region statistics

        /// <summary>
        /// This and the counters below keep their default of zero until CalculateStatistics assigns
        /// them. Their private setters mean the grid can only display them, and sort orders 100 to
        /// 110 keep them in that order.
        /// </summary>
        [Category("Statistics")]
        [DisplayName("InternalElements")]
        [PropertySortOrderAttribute(100)]
        [ReadOnly(true)]
        [DescriptionAttribute("Number of all InternalElements in the current document.")]
        public int InternalElementCount { get; private set; }

        [Category("Statistics")]
        [DisplayName("SystemUnitClass")]
        [PropertySortOrderAttribute(101)]
        [ReadOnly(true)]
        [DescriptionAttribute("Number of all SystemUnitClasses in the current document.")]
        public int SystemUnitClassCount { get; private set; }

        [Category("Statistics")] 
        [DisplayName("RoleClass")]
        [ReadOnly(true)]
        [PropertySortOrderAttribute(102)]
        [DescriptionAttribute("Number of all RoleClasses in the current document.")]
        public int RoleClassCount { get; private set; }

        [Category("Statistics")]
        [DisplayName("InterfaceClass")]
        [PropertySortOrderAttribute(103)]
        [ReadOnly(true)]
        [DescriptionAttribute("Number of all InterfaceClasses in the current document.")]
        public int InterfaceClassCount { get; private set; }

        [Category("Statistics")]
        [DisplayName("AttributeType")]
        [PropertySortOrderAttribute(104)]
        [ReadOnly(true)]
        [DescriptionAttribute("Number of all AttributeTypes in the current document.")]
        public int AttributeTypeCount { get; private set; }

        [Category("Statistics")]
        [DisplayName("Attributes")]
        [PropertySortOrderAttribute(105)]
        [ReadOnly(true)]
        [DescriptionAttribute("Number of all Attributes in the current document.")]
        public int AttributeCount { get; private set; }

        /// <summary>
        /// The reference counters come from separate service calls from the class counters, so a
        /// document can show classes that nothing references.
        /// </summary>
        [Category("Statistics")]
        [DisplayName("AttributeType References")]
        [PropertySortOrderAttribute(106)]
        [ReadOnly(true)]
        [DescriptionAttribute("Number of all AttributeType References in the current document.")]
        public int AttributeTypeReference { get; private set; }

        [Category("Statistics")]
        [DisplayName("RoleClass References")]
        [PropertySortOrderAttribute(107)]
        [ReadOnly(true)]
        [DescriptionAttribute("Number of all RoleClass References in the current document.")]
        public int RoleClassReference { get; private set; }

        [Category("Statistics")]
        [DisplayName("SystemUnitClass References")]
        [PropertySortOrderAttribute(108)]
        [ReadOnly(true)]
        [DescriptionAttribute("Number of all SystemUnitClass References in the current document.")]
        public int SystemUnitClassReference { get; private set; }

        [Category("Statistics")]
        [DisplayName("Interface Instance")]
        [PropertySortOrderAttribute(109)]
        [ReadOnly(true)]
        [DescriptionAttribute("Number of all Interface Instances in the current document.")]
        public int InterfaceInstance { get; private set; }

        /// <summary>
        /// This is the last counter that CalculateStatistics assigns and raises, so adding a new
        /// statistic means extending both this list and that method.
        /// </summary>
        [Category("Statistics")]
        [DisplayName("InternalLinks")]
        [PropertySortOrderAttribute(110)]
        [ReadOnly(true)]
        [DescriptionAttribute("Number of all InternalLinks in the current document.")]
        public int InternalLinks { get; private set; }

        #endregion

        /// <summary>
        /// defines a (logical) file name of the CAEX document. It can also have an internal path definition. For documents in an AutomationML container the part URI is shown.
        /// </summary>
        [DisplayNameAttribute("File name")]
        [Category("Document")]
        [PropertySortOrder(1)]
        [DescriptionAttribute("The file name and path of the current opened AML file. If the file is a container part the part URI is shown.")]

        public string FileName
        {
            get { return CaexFile.FileName; }
            // Empty names and names not ending in ".aml" are ignored without feedback, and the
            // check is case-sensitive. Outside a container, the new name replaces the file name in
            // the current file path, so C:\p\a.aml renamed to b.aml becomes C:\p\b.aml. Inside a
            // container, the name is used as a part URI with a leading slash, so "parts/b.aml"
            // becomes "/parts/b.aml". DisplayName and FileName are raised even when the name was
            // unchanged.
            set
            {
                if (string.IsNullOrEmpty(value)) return;
                if (!value.EndsWith(".aml")) return;
                if (CaexFile.FileName != value)
                {
                    CaexFile.FileName = value;
                    if (!MainViewModel.Instance.IsContainer)
                    {
                        // Path.Combine returns the second argument when it is rooted, so an
                        // absolute file name replaces the whole path.
                        MainViewModel.Instance.ChangeFilePath(Path.Combine(Path.GetDirectoryName(MainViewModel.Instance.FilePath) ?? string.Empty, CaexFile.FileName));
                    }
                    else
                    {
                        // container part uri
                        MainViewModel.Instance.ChangeFilePath((value[0] != '/') ? ('/' + value) : value);
                    }
                }
                Editor?.RaisePropertyChanged("DisplayName");
                RaisePropertyChanged("FileName");
            }
        }

        /// <summary>
        /// defines the version of the schema. Each CAEX document must specify which CAEX version it requires
        /// </summary> 
        [DisplayNameAttribute("Schema version")]
        [Category("Document")]
        [DescriptionAttribute("Describes the version of the schema. Each CAEX document must specify which CAEX version it requires. The version number of a CAEX document must fit to the version number specified in the CAEX schema file.")]

        [PropertySortOrder(3)]
        [ReadOnly(true)]
        public string SchemaVersion => CaexFile.SchemaVersion;

        /// <summary>
        /// sequence of elements with information about the source(s) of the CAEX document
        /// </summary>
        [Browsable(true)]
        [Category("Source")]
        [PropertySortOrderAttribute(20)]
        [System.ComponentModel.TypeConverter(typeof(SourceInfoConverter))]
        [DisplayName("Source document information")]
        [DescriptionAttribute("Provides information about the source(s) of the CAEX document.")]
        public CAEXSourceInfoSequenceEditor SourceDocumentInformation { get; set; }

        /// <summary>
        /// sequence of elements with information about the source(s) of the CAEX document
        /// </summary>

        [Browsable(true)]
        [Category("Source")]
        [PropertySortOrderAttribute(20)]
        [System.ComponentModel.TypeConverter(typeof(SourceInfoConverter))]
        [DisplayName("Writer information")]
        [DescriptionAttribute("Provides information about the source(s) of the CAEX document.")]
        public CAEXSequenceOfMetaDataEditor WriterInformation { get; set; }

        /// <summary>
        /// Both SourceDocumentInformation and WriterInformation use this converter, so whichever of
        /// the two is visible shows the same fixed label.
        /// </summary>
        public class SourceInfoConverter : TypeConverter
        {
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                return "Source document information collection";
            }
        }

        /// <summary>
        /// Set only in the constructor. The FileName setter uses it to refresh DisplayName on the
        /// owning file editor view model.
        /// </summary>
        [Browsable(false)]
        public CAEXFileEditorViewModel Editor { get; }

        #endregion
    }
}
