/*
 * Wraps an AutomationML container package so it can be shown and edited in a property grid, always
 * working on a temporary copy rather than on the target file. The constructors create or copy that
 * temporary package, and can add the currently open CAEX document as a root part together with a
 * matching schema part. All part editors are kept in AMLContainerParts, keyed by their URI string,
 * while RootParts and ContainerContent hold the views shown in the grid. Saving writes the open
 * document back into its part and saves the package; SaveToFile then closes it, copies the
 * temporary file to the target path, reopens the temporary file and rebuilds every collection. The
 * static _tempContainerFileName is shared by every instance and by the static loaders. The magic
 * values "#SAVE#" and "#Extract#" written by the grid trigger saving and extraction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using Infragistics.Controls.Editors;
using Ookii.Dialogs.Wpf;
using Microsoft.Win32;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Engine.AmlObjects;
using Aml.Editor.Plugin.Contracts;
using Aml.Engine.CAEX;
using Aml.Engine.Schema;
using Aml.Engine.XML;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public sealed class AMLContainerEditor : ExpandableViewModel, IDisposable
    {
        #region Private Fields

        // Always point to correct container file followed by pressing the save button. Return value of the property grid.
        private string _containerFilename;

        /// <summary>
        /// Holds only this editor's own flag; the IsModified getter also folds in the main view
        /// model's state.
        /// </summary>
        private bool _isModified;

        // Location of the actual AutomationMLContainer.
        static string _tempContainerFileName;

        #endregion Private Fields

        #region Private Methods

        /// <summary>
        /// Extracts the schema for the open document's CAEX version into the temp directory and
        /// records that version in Schema. It then adds the schema as a "CAEXSchema" part, but only
        /// when the document has a file path and uri is already a registered part. Schema is set
        /// even when one of those checks stops the method early.
        /// </summary>
        void AddCAEXSchemaPart(string uri)
        {
            // Only the temp directory is passed in; ExtractSchemaToFile's return value replaces it
            // with the extracted file's path.
            string tempFile = Path.GetTempPath();

            // Any version other than 2.15 is handled as 3.0.
            if (MainViewModel.Instance.CAEXDocument.Schema == CAEXDocument.CAEXSchema.CAEX2_15)
            {
                tempFile = AMLSchemaManager2_15.ExtractSchemaToFile(tempFile);
                Schema = CAEXDocument.CAEXSchema.CAEX2_15;
            }
            else
            {
                tempFile = AMLSchemaManager3_0.ExtractSchemaToFile(tempFile);
                Schema = CAEXDocument.CAEXSchema.CAEX3_0;
            }

            if (string.IsNullOrEmpty(MainViewModel.Instance.FilePath))
            {
                return;
            }

            if (!AMLContainerParts.TryGetValue(uri, out AMLContainerPartEditor editor))
            {
                return;
            }

            // The part is added only when extraction returned a path; it is attached with "/Root"
            // as its reference.
            if (tempFile != null)
            {
                AddPartFromFile("CAEXSchema", tempFile, "/Root", null);
            }
        }

        #endregion Private Methods

        #region Public Constructors

        /// <summary>
        /// Asks the user for the target file through a save dialog. If the dialog is cancelled, the
        /// constructor returns with AMLContainer and every collection left null.
        /// </summary>
        public AMLContainerEditor()
        {
            string filePath = "";
            SaveFileDialog dialog = new()
            {
                DefaultExt = "amlx",
                Filter = "AML Container (*.amlx)|*.amlx",
                Title = "Create new AML container."
            };
            bool? dialogResult = dialog.ShowDialog();
            if (dialogResult.HasValue && dialogResult.Value)
            {
                filePath = dialog.FileName;
                if (File.Exists(filePath))
                {
                    // An existing file at the chosen path is deleted at once, before anything has
                    // been written to it.
                    File.Delete(filePath);
                }
            }

            if (string.IsNullOrEmpty(filePath))
            {
                // No file where to save container
                return;
            }

            _containerFilename = filePath;

            // Also create a temp container
            if (!string.IsNullOrEmpty(_tempContainerFileName) && File.Exists(_tempContainerFileName))
            {
                File.Delete(_tempContainerFileName);
            }

            // GetTempFileName creates an empty file, and FileMode.Create turns it into a new
            // package.
            _tempContainerFileName = Path.GetTempFileName();
            AMLContainer = new AutomationMLContainer(_tempContainerFileName, FileMode.Create, FileAccess.ReadWrite);

            RootParts = new AMLContainerRootDocumentCollection(this);
            AMLContainerParts = new AMLContainerPartDictionary(this);


            // If an AML document is open, transfer it to AutomationMLContainer as root
            // If not, wait for a 'Open file' command
            if (MainViewModel.Instance.CAEXDocument != null)
            {
                // A document on disk gets a URI derived from its file name relative to "/Root". An
                // unsaved document is named after the container instead, so "C:\x\plant.amlx"
                // gives "/plant.aml".
                string fileUriString = File.Exists(MainViewModel.Instance.FilePath)
                                           ? AMLContainerPartEditor.CreateURIFromFileName(this, MainViewModel.Instance.FilePath, "/Root")
                                           : "/" + Path.GetFileNameWithoutExtension(filePath) + ".aml";

                // The file name is set before SaveToStream, so the serialized document carries the
                // same URI as its part.
                MainViewModel.Instance.CAEXDocument.CAEXFile.FileName = fileUriString;

                var editor =
                    new AMLContainerPartEditor(AMLContainer.AddRoot(MainViewModel.Instance.CAEXDocument.SaveToStream(true), AMLContainerPartEditor.CreatePartURI(fileUriString)))
                    {
                        RelationsShipType = AutomationMLContainer.RelationshipType.Root,
                        AMLContainerEditor = this
                    };

                // The part must be registered under fileUriString before AddCAEXSchemaPart runs,
                // because that method looks the URI up and adds no schema if the lookup fails.
                AMLContainerParts.Add(fileUriString, editor);

                RootParts.Add(editor);
                AddCAEXSchemaPart(fileUriString);
                AMLContainerPartEditor.EditExternals(this, editor, MainViewModel.Instance.CAEXDocument);

                // Notifies bindings only after EditExternals has run, so the refreshed
                // RelatedContent includes whatever that call added.
                editor.RaisePropertyChanged(nameof(editor.RelatedContent));

                // Switching the main file path to the part URI is what lets Save later find this
                // part through MainViewModel.Instance.FilePath.
                MainViewModel.Instance.ChangeFilePath(fileUriString);

                // The container has not been written to the target yet, so it starts out modified.
                IsModified = true;
            }

            // Built after the parts are registered, so that Update can list them.
            ContainerContent = new AMLContainerPartURLCollection(this, null);
            ContainerContent.Update();
        }

        /// <summary>
        /// Uses a given target path with no dialog. An empty path leaves the object without a
        /// package or collections. When addRoot is false, or no document is open, the container
        /// stays without a root.
        /// </summary>
        public AMLContainerEditor(string path, bool addRoot = true)
        {
            if (string.IsNullOrEmpty(path))
            {
                // No file where to save container
                return;
            }

            _containerFilename = path;

            // An existing target is copied to a fresh temp file. Otherwise any earlier temp file
            // is replaced, or a first one is created. If the field names a temp file that no
            // longer exists, that name is reused as it is.
            if (File.Exists(path))
            {
                // Existing file
                // Also create a temp container
                _tempContainerFileName = Path.GetTempFileName();
                File.Copy(path, _tempContainerFileName, true);
            }
            else if (!string.IsNullOrEmpty(_tempContainerFileName) && File.Exists(_tempContainerFileName))
            {
                // Only init once
                File.Delete(_tempContainerFileName);
                _tempContainerFileName = Path.GetTempFileName();
            }
            else if (string.IsNullOrEmpty(_tempContainerFileName))
            {
                _tempContainerFileName = Path.GetTempFileName();
            }

            AMLContainer = new AutomationMLContainer(_tempContainerFileName, FileMode.Create, FileAccess.ReadWrite);

            RootParts = new AMLContainerRootDocumentCollection(this);
            AMLContainerParts = new AMLContainerPartDictionary(this);

            // The single & evaluates both operands; the outcome is the same as &&.
            if (MainViewModel.Instance.CAEXDocument != null & addRoot)
            {
                // The URI defaults to "/Root". It is derived from the file name when the document
                // exists on disk. It is named after the container only when the main path is
                // exactly "newfile.aml", so "D:\a\line.amlx" gives "/line.aml".
                string fileUriString = "/Root";
                if (File.Exists(MainViewModel.Instance.FilePath))
                {
                    fileUriString = AMLContainerPartEditor.CreateURIFromFileName(this, MainViewModel.Instance.FilePath, fileUriString);
                }
                else
                {
                    if (MainViewModel.Instance.FilePath == "newfile.aml")
                    {
                        string fileName = Path.GetFileNameWithoutExtension(path) + ".aml";
                        fileUriString = "/" + fileName;
                    }
                }

                using (Stream stream = MainViewModel.Instance.CAEXDocument.SaveToStream(true))
                {
                    var editor =
                        new AMLContainerPartEditor(AMLContainer.AddRoot(stream, AMLContainerPartEditor.CreatePartURI(fileUriString)))
                        {
                            RelationsShipType = AutomationMLContainer.RelationshipType.Root,
                            AMLContainerEditor = this
                        };

                    AMLContainerParts.Add(fileUriString, editor);

                    RootParts.Add(editor);

                    AddCAEXSchemaPart(fileUriString);

                    AMLContainerPartEditor.EditExternals(this, editor, MainViewModel.Instance.CAEXDocument);

                    editor.RaisePropertyChanged(nameof(editor.RelatedContent));
                    MainViewModel.Instance.ChangeFilePath(fileUriString);
                }

                // Marked modified because the root part exists only in the temp package.
                IsModified = true;
            }


            ContainerContent = new AMLContainerPartURLCollection(this, null);
            ContainerContent.Update();
        }

        /// <summary>
        /// Wraps an already opened package. _containerFilename stays null here;
        /// LoadFromContainerFile sets it through an object initializer after this constructor
        /// returns.
        /// </summary>
        public AMLContainerEditor(AutomationMLContainer container)
        {
            AMLContainer = container;
            LoadContentFromContainer();
        }

        /// <summary>
        /// Rebuilds all three collections from the package's relationships, so it can be called on
        /// an existing package and again after SaveToFile reopens it.
        /// </summary>
        private void LoadContentFromContainer()
        {
            RootParts = new AMLContainerRootDocumentCollection(this);
            AMLContainerParts = new AMLContainerPartDictionary(this);

            ContainerContent = new AMLContainerPartURLCollection(this, null);

            // Root parts are loaded first, so the filter below can copy their editors into
            // RootParts before the other types are added.
            AMLContainerParts.AddContainerContent(AMLContainer, AutomationMLContainer.RelationshipType.Root);

            foreach (AMLContainerPartEditor root in AMLContainerParts.Values.Where(editor => editor.RelationsShipType == AutomationMLContainer.RelationshipType.Root))
            {
                RootParts.Add(root);
            }

            // Only these four further relationship types are requested here at the top level.
            AMLContainerParts.AddContainerContent(AMLContainer, AutomationMLContainer.RelationshipType.CAEXSchema);
            AMLContainerParts.AddContainerContent(AMLContainer, AutomationMLContainer.RelationshipType.PLCopenXmlSchema);
            AMLContainerParts.AddContainerContent(AMLContainer, AutomationMLContainer.RelationshipType.ColladaSchema);
            AMLContainerParts.AddContainerContent(AMLContainer, AutomationMLContainer.RelationshipType.Library);

            // We need to update it here else it will fail later on.
            ContainerContent.Update();

            // Freshly loaded content matches the package, so the own flag is cleared.
            IsModified = false;
        }

        #endregion Public Constructors

        #region Public Properties

        // The actual package or zip container
        [Browsable(false)]
        public AutomationMLContainer AMLContainer { get; set; }

        [Category("Container"), DisplayName("Compression mode"), PropertySortOrder(10)]
        [Description("Specifies the compression level for content that is stored in an AutomationML container.")]
        public CompressionOption CompressionMode
        {
            // Reads and writes straight through to the package, so AMLContainer must be set.
            get => AMLContainer.CompressionMode;
            set
            {
                AMLContainer.CompressionMode = value;
                RaisePropertyChanged(nameof(CompressionMode));
            }
        }

        [PropertySortOrder(200), DisplayName("Additional content"), Category("Container"),
         TypeConverter(typeof(PartListConverter))]
        [Description("Parts, stored in an AutomationML container at the top level.")]
        public AMLContainerPartURLCollection ContainerContent { get; set; }

        /// <summary>
        /// Derived from the package's own file name, not from _containerFilename.
        /// </summary>
        [Browsable(false)]
        public string ContainerDirectory => Path.GetDirectoryName(AMLContainer.ContainerFilename);

        /// <summary>
        /// The grid's option button writes "#SAVE#". Any other value is just stored, with no save
        /// and no change notification.
        /// </summary>
        [Category("Container"), DisplayName("File"), PropertySortOrder(0)]
        [Description("The path and file name of the AutomationML container. The displayed option button saves the contents of all parts and relationships " +
                     "that are contained in the container.")]
        [DefaultValue("#SAVE#")]
        public string ContainerFilename
        {
            get => _containerFilename;

            set
            {
                // Handle magic value
                if (value != "#SAVE#")
                {
                    _containerFilename = value;
                    return;
                }

                // A modified main document is saved through the main view model; otherwise
                // Save(null) saves the package and copies it to ContainerFilename.
                if (MainViewModel.Instance.IsModified)
                {
                    MainViewModel.Instance.SaveToContainer();
                    return;
                }

                Save(null);
            }
        }

        /// <summary>
        /// The getter always reports the package's directory. Any value other than "#Extract#" is
        /// ignored and nothing is stored.
        /// </summary>
        [Category("Container"), DisplayName("Extraction directory"), PropertySortOrder(20)]
        [Description("The displayed option button extracts the contents of all parts and relationships that are contained in the container to the selected folder.")]
        [DefaultValue("#Extract#")]
        public string ExtractionDirectory
        {
            get => AMLContainer.ExtractionDirectory;

            set
            {
                if (value != "#Extract#")
                {
                    return;
                }

                // Handle magic value
                
                var browserDialog = new VistaFolderBrowserDialog
                {
                    ShowNewFolderButton = true,
                    Description = "Select the AMLContainer extraction directory",
                    SelectedPath = AMLContainer.ExtractionDirectory
                };
                // Cancelling the dialog, or a null result, leaves everything unchanged.
                if (!(browserDialog.ShowDialog() ?? false))
                {
                    return;
                }

                // Extracts every file to the chosen folder; the notification makes the grid read
                // the getter again.
                AMLContainer.ExtractAllFiles(browserDialog.SelectedPath);
                RaisePropertyChanged(nameof(ExtractionDirectory));
            }
        }

        /// <summary>
        /// True only with at least two parts whose relationship is Root, for example 2 &gt; 1.
        /// </summary>
        [Browsable(false)]
        public bool HasMultipleRootDocuments => RootParts.Count(p => p.RelationsShipType == AutomationMLContainer.RelationshipType.Root) > 1;


        [Browsable(false)]
        public bool IsModified
        {
            // && binds tighter than ||, so this is own flag OR (main is a container AND main is
            // modified). Setting false therefore still reads true while the main document is
            // modified.
            get => _isModified || MainViewModel.Instance.IsContainer && MainViewModel.Instance.IsModified;
            set => Set(ref _isModified, value);
        }

        [PropertySortOrder(100), DisplayName("Root Documents"), Category("Container")]
        [Description("All AutomationML document parts in the AutomationML container, defined with the 'Root' relationship.")]
        public AMLContainerRootDocumentCollection RootParts { get; set; }

        /// <summary>
        /// Set only by AddCAEXSchemaPart; hidden from the grid and read-only there.
        /// </summary>
        [Category("Container")]
        [PropertySortOrder(50)]
        [ReadOnly(true)]
        [Browsable(false)]
        [DisplayName("Schema version")]
        [Description("The CAEX schema version associated with the current opened AML document. " +
                     "This property is read only and can only be changed performing a document transformation.")]

        public CAEXDocument.CAEXSchema Schema { get; internal set; }

        // All parts in the container. Access with Uri
        internal AMLContainerPartDictionary AMLContainerParts { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Returns a file URI for the directory of the document's path, e.g. "C:\data\plant.aml"
        /// gives the URI for "C:\data". It returns null for an empty path or a bare name like
        /// "plant.aml", which has no directory part.
        /// </summary>
        public static Uri DocumentUri(CAEXDocument document)
        {
            var directory = document.FilePath;
            if (string.IsNullOrEmpty(directory))
            {
                return null;
            }

            var documentDir = Path.GetDirectoryName(directory);
            if (string.IsNullOrEmpty(documentDir))
            {
                return null;
            }

            // A relative directory such as "data" is not an absolute URI, so a warning is shown
            // and null is returned.
            var success = Uri.TryCreate(documentDir, UriKind.Absolute, out Uri documentUri);
            if (documentUri == null)
            {
                MessageBox.Show("Could not create a Document URI " + documentDir, @"AMLEditor", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return documentUri;
        }

        /// <summary>
        /// Derives a unique part URI from the file name and reference; an empty result means a name
        /// clash, which is reported with null returned. name selects the package call. "Collada",
        /// "PLCopenXml" and unrecognized names need relatedEditor and otherwise leave contentPart
        /// null. "Library" can be top-level or related.
        /// </summary>
        public PackagePart AddPartFromFile(string name, string fileName, string referenceToFile, AMLContainerPartEditor relatedEditor)
        {
            var partUriString = AMLContainerPartEditor.CreateURIFromFileName(this, fileName, referenceToFile);
            if (string.IsNullOrEmpty(partUriString))
            {
                MessageBox.Show("URL is not unique in this container. Use a different file name!", @"AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
                return null;
            }

            PackagePart contentPart = null;

            switch (name)
            {
                case "CAEXSchema":
                    contentPart = AMLContainer.AddCAEXSchema(fileName, AMLContainerPartEditor.CreatePartURI(partUriString));
                    break;
                case "Collada":
                    if (relatedEditor == null)
                    {
                        break;
                    }

                    contentPart = AMLContainer.AddCollada(relatedEditor.PackagePart, fileName, AMLContainerPartEditor.CreatePartURI(partUriString), true);
                    break;
                case "ColladaSchema":
                    contentPart = AMLContainer.AddColladaSchema(fileName, AMLContainerPartEditor.CreatePartURI(partUriString));
                    break;
                case "Library":
                    contentPart = relatedEditor == null
                        ? AMLContainer.AddLibrary(fileName, AMLContainerPartEditor.CreatePartURI(partUriString))
                        : AMLContainer.AddLibrary(relatedEditor.PackagePart, fileName, AMLContainerPartEditor.CreatePartURI(partUriString), true);
                    break;
                case "PLCopenXml":
                    if (relatedEditor == null)
                    {
                        break;
                    }

                    contentPart = AMLContainer.AddPLCopenXml(relatedEditor.PackagePart, fileName, AMLContainerPartEditor.CreatePartURI(partUriString), true);
                    break;
                case "PLCopenXmlSchema":
                    contentPart = AMLContainer.AddPLCopenXmlSchema(fileName, AMLContainerPartEditor.CreatePartURI(partUriString));
                    break;
                case "RootDocument":
                    contentPart = AMLContainer.AddRoot(fileName, AMLContainerPartEditor.CreatePartURI(partUriString));
                    break;
                default:
                    if (relatedEditor != null)
                    {
                        contentPart = AMLContainer.AddAnyContent(relatedEditor.PackagePart, fileName, AMLContainerPartEditor.CreatePartURI(partUriString), null, true);
                    }
                    break;
            }

            // The relationship type comes from the same name via Relationship, so the switch above
            // and that mapping have to stay in step.
            AMLContainerParts.Add(partUriString,
                new AMLContainerPartEditor(contentPart)
                {
                    AMLContainerEditor = this,
                    RelationsShipType = Relationship(name),
                    RelatedPartEditor = relatedEditor
                });

            // Related parts can be unknown, e.g. if the link points to 'Source/my4083.7z' and Source' is added as linked package part after this part.
            // The caller has to update the related container!
            if (relatedEditor != null)
            {
                // Refreshes the related editor's list so that it shows the new part.
                relatedEditor.RelatedContent.Update();
            }

            return contentPart;
        }

        /// <summary>
        /// Works like AddPartFromFile but reads from a stream and derives the URI with no
        /// reference. It does not refresh relatedEditor.RelatedContent, so the caller has to.
        /// </summary>
        public PackagePart AddPartFromStream(string name, string fileName, Stream fileStream, AMLContainerPartEditor relatedEditor)
        {
            var partUriString = AMLContainerPartEditor.CreateURIFromFileName(this, fileName, null);
            if (string.IsNullOrEmpty(partUriString))
            {
                MessageBox.Show("URL is not unique in this container. Use a different file name!", @"AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
                return null;
            }

            PackagePart contentPart = null;

            switch (name)
            {
                case "CAEXSchema":
                    contentPart = AMLContainer.AddCAEXSchema(fileStream, AMLContainerPartEditor.CreatePartURI(partUriString));
                    break;
                case "Collada":
                    if (relatedEditor == null)
                    {
                        break;
                    }
                    contentPart = AMLContainer.AddCollada(relatedEditor.PackagePart, fileStream, AMLContainerPartEditor.CreatePartURI(partUriString), true);
                    break;
                case "ColladaSchema":
                    contentPart = AMLContainer.AddColladaSchema(fileStream, AMLContainerPartEditor.CreatePartURI(partUriString));
                    break;
                case "Library":
                    contentPart = relatedEditor == null
                        ? AMLContainer.AddLibrary(fileStream, AMLContainerPartEditor.CreatePartURI(partUriString))
                        : AMLContainer.AddLibrary(relatedEditor.PackagePart, fileStream, AMLContainerPartEditor.CreatePartURI(partUriString), true);
                    break;
                case "PLCopenXml":
                    if (relatedEditor == null)
                    {
                        break;
                    }
                    contentPart = AMLContainer.AddPLCopenXml(relatedEditor.PackagePart, fileStream, AMLContainerPartEditor.CreatePartURI(partUriString), true);
                    break;
                case "PLCopenXmlSchema":
                    contentPart = AMLContainer.AddPLCopenXmlSchema(fileStream, AMLContainerPartEditor.CreatePartURI(partUriString));
                    break;
                case "RootDocument":
                    contentPart = AMLContainer.AddRoot(fileStream, AMLContainerPartEditor.CreatePartURI(partUriString));
                    break;
                default:
                    if (relatedEditor != null)
                    {
                        contentPart = AMLContainer.AddAnyContent(relatedEditor.PackagePart, fileStream, AMLContainerPartEditor.CreatePartURI(partUriString), null, true);
                    }
                    break;
            }


            AMLContainerParts.Add(partUriString,
                new AMLContainerPartEditor(contentPart)
                {
                    AMLContainerEditor = this,
                    RelationsShipType = Relationship(name),
                    RelatedPartEditor = relatedEditor
                });

            return contentPart;
        }

        /// <summary>
        /// Releases nothing; the package is released through Close or Unload.
        /// </summary>
        public void Dispose()
        {
        }

        public override string ToString() => "AutomationML Container";

        #endregion Public Methods

        #region Internal Methods


        // Return an absolute path to a file.
        // The documentBaseUri is used as basis for constructing an absolute path, if the value is a relative path
        internal static string FilePathFromValue(string path, Uri documentBaseURI)
        {
            // Every failure returns an empty string: empty input, an unparsable value, a relative
            // value with no base, a non-file scheme such as http, or a file that does not exist.
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            // Remove leading whacks
            path = path.TrimStart('/');

            // try to make a Uri out of it
            if (!Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out var uriValue))
            {
                return string.Empty;
            }

            if (!uriValue.IsAbsoluteUri && documentBaseURI != null)
            {
                var success = Uri.TryCreate(Path.GetFullPath(Path.Combine(documentBaseURI.LocalPath, path)),
                    UriKind.RelativeOrAbsolute, out uriValue);

                if (!success)
                {
                    return string.Empty;
                }
            }

            if (!uriValue.IsAbsoluteUri || !uriValue.Scheme.Equals("file", StringComparison.InvariantCultureIgnoreCase))
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(uriValue.LocalPath))
            {
                return string.Empty;
            }

            if (!File.Exists(uriValue.LocalPath))
            {
                return string.Empty;
            }

            return uriValue.LocalPath;
        }

        
        /// <summary>
        /// Copies an existing file to a new temp file and opens that copy, updating the static
        /// field shared with every instance. For a missing file, an existing temp file is replaced
        /// by a fresh empty one.
        /// </summary>
        internal static AutomationMLContainer LoadFromFile(string containerFile)
        {
            if (string.IsNullOrEmpty(containerFile))
            {
                return null;
            }

            if (File.Exists(containerFile))
            {
                // Also create a temp container
                _tempContainerFileName = Path.GetTempFileName();
                File.Copy(containerFile, _tempContainerFileName, true);
            }
            else if (!string.IsNullOrEmpty(_tempContainerFileName) && File.Exists(_tempContainerFileName))
            {
                File.Delete(_tempContainerFileName);
                _tempContainerFileName = Path.GetTempFileName();
            }

            AutomationMLContainer container = new(_tempContainerFileName, FileMode.Open, FileAccess.ReadWrite);

            return container;
        }

        // Loaded from file
        internal static AMLContainerEditor LoadFromContainerFile(string containerFile)
        {
            // The initializer runs after the constructor has loaded the content, so the target
            // path is set last.
            AMLContainerEditor container = new(LoadFromFile(containerFile)) { _containerFilename = containerFile };

            return container;
        }

        internal static AMLContainerEditor LoadFromContainerStream(Stream containerFile)
        {
            // No temp copy is made and _containerFilename stays null, so a later Save skips the
            // copy to a target file.
            AMLContainerEditor container = new(new AutomationMLContainer(containerFile, FileMode.Open, FileAccess.ReadWrite));

            return container;
        }


        /// <summary>
        /// Maps the part names used by AddPartFromFile and AddPartFromStream to relationship types;
        /// "RootDocument" maps to Root and any other name to AnyContent.
        /// </summary>
        internal static AutomationMLContainer.RelationshipType Relationship(string name)
        {
            return name switch
            {
                "CAEXSchema" => AutomationMLContainer.RelationshipType.CAEXSchema,
                "Collada" => AutomationMLContainer.RelationshipType.Collada,
                "ColladaSchema" => AutomationMLContainer.RelationshipType.ColladaSchema,
                "Library" => AutomationMLContainer.RelationshipType.Library,
                "PLCopenXml" => AutomationMLContainer.RelationshipType.PLCopenXml,
                "PLCopenXmlSchema" => AutomationMLContainer.RelationshipType.PLCopenXmlSchema,
                "RootDocument" => AutomationMLContainer.RelationshipType.Root,
                _ => AutomationMLContainer.RelationshipType.AnyContent,
            };
        }

        /// <summary>
        /// With no package the ?. yields null and an InvalidOperationException is thrown. A schema
        /// part is added only when the package has no CAEX schema yet.
        /// </summary>
        internal void AddSchemaFile(string uri)
        {
            IEnumerable<PackagePart> schemas = AMLContainer?.GetPartsByRelationShipType(AutomationMLContainer.RelationshipType.CAEXSchema);

            if (schemas == null)
            {
                throw new InvalidOperationException();
            }

            if (!schemas.Any())
            {
                AddCAEXSchemaPart(uri);
            }
        }

        /// <summary>
        /// Renames a part: relinks it in the package, re-keys the dictionary and rewrites matching
        /// external references in the open document. Each step that fails returns silently; the
        /// early ones return before anything has changed.
        /// </summary>
        internal void ChangeFileUri(string oldFilePath, string newFilePath)
        {
            // Do not insert same file twice
            // Happens if we create a new container and select add root
            if (AMLContainerParts.TryGetValue(oldFilePath, out _) &&
                AMLContainerParts.TryGetValue(newFilePath, out _))
            {
                return;
            }

            // Was an AMLContainerPartEditor loaded?
            if (!AMLContainerParts.TryGetValue(oldFilePath, out AMLContainerPartEditor editor))
            {
                // Root
                return;
            }

            if (string.IsNullOrEmpty(AMLContainerPartEditor.CreateURIFromFileName(this, newFilePath, null)))
            {
                // Filename is in conflict with other file. AddPartFromFile()  shows the message
                return;
            }

            // The new name replaces the old path without its slashes while keeping the leading
            // slash: old "/plant.aml" with new "line.aml" gives "/line.aml".
            var tempPath = newFilePath.Trim(new char[] { '\\', '/' });
            var del = oldFilePath.Trim('/');
            var newUri = AMLContainerPartEditor.CreatePartURI(oldFilePath.Replace(del, tempPath));
            if (newUri == null)
            {
                return;
            }

            // A failed relink stops here, before the dictionary or the editor has been touched.
            if (!AMLContainer.RelinkPart(editor.PackagePart, editor.RelatedPartEditor?.PackagePart, newUri))
            {
                return;
            }

            if (AMLContainerParts.Remove(oldFilePath))
            {
                // The key is stored unescaped, so "%20" in the URI becomes a space and matches the
                // readable paths used elsewhere.
                AMLContainerParts.Add(Uri.UnescapeDataString(newUri.ToString()), editor);
            }

            editor.PartURI = newUri.ToString();
            editor.PackagePart = AMLContainer.GetPart(newUri);
            editor.RelatedContent?.Update();

            // Scans the open document's external links.
            var cea =
                new EditPartImportViewModel(MainViewModel.Instance.CAEXDocument);
            if (!cea.HasExternalData)
            {
                return;
            }

            foreach (ExternalLinkViewModel item in cea.ExternalData)
            {
                if (item.UriString != oldFilePath)
                {
                    continue;
                }

                // Only references whose URI equals the old path are rewritten, each interface of
                // the file's group by replacing the old path inside its reference value.
                foreach (var att in item.Group.Select(e => e.RefURIAttribute))
                    att.Value = att.Value.Replace(oldFilePath, newFilePath);
            }
        }

        /// <summary>
        /// Closes and disposes the package and nulls it, but keeps the collection instances and
        /// only empties them. SaveToFile calls this before copying the temp file, so the copy is
        /// taken from a closed package.
        /// </summary>
        internal void Close()
        {
            AMLContainer?.Close();
            AMLContainer?.Dispose();
            AMLContainer = null;
            RootParts.Clear();
            AMLContainerParts.Clear();
            ContainerContent.ClearAll();
        }

        /// <summary>
        /// Deletes the part from the package through its editor, then drops it from the dictionary
        /// and from the related editor's list.
        /// </summary>
        internal void Remove(AMLContainerPartEditor externalEditor)
        {
            externalEditor.DeletePart();
            AMLContainerParts.Remove(externalEditor.PartURI);
            externalEditor.RelatedPartEditor?.RelatedContent.Remove(externalEditor.PartURI);
        }

        /// <summary>
        /// Creates a new package at ContainerFilename and recreates each part with the same URI and
        /// content type, copying its bytes across.
        /// </summary>
        private void CopyPackage()
        {
            using Package packageDest = Package.Open(ContainerFilename, FileMode.Create);
            // Create the document part of the resulting package
            foreach (PackagePart partSource in AMLContainer.GetParts())
            {
                // Create the part in the resulting package
                PackagePart packagePartDest = packageDest.CreatePart(partSource.Uri, partSource.ContentType);
                // Copy data from the source document part into the target part
                partSource.GetStream().CopyTo(packagePartDest.GetStream());
            }
        }


        /// <summary>
        /// When the main document is modified, it is written into the part registered under the
        /// main file path, which the constructors set through ChangeFilePath. The package is then
        /// saved and the own flag cleared.
        /// </summary>
        internal void Save(string? containerPath = null)
        {
            if (MainViewModel.Instance.IsModified)
            {
                AMLContainerParts.TryGetValue(MainViewModel.Instance.FilePath, out var currentPart);

                AMLContainerPartEditor.EditExternals(this, currentPart, MainViewModel.Instance.CAEXDocument);
                var stream = MainViewModel.Instance.CAEXDocument.SaveToStream(true) as MemoryStream;
                using var caexDocumentStream = currentPart?.PackagePart.GetStream();
                if (caexDocumentStream != null)
                {
                    // Resetting the position and truncating to zero means a shorter document, say
                    // 8 KB over an old 10 KB, leaves no stale trailing bytes.
                    caexDocumentStream.Position = 0;
                    caexDocumentStream.SetLength(0);
                    stream?.WriteTo(caexDocumentStream);
                }
            }

            AMLContainer?.Save();

            IsModified = false;

            // With no path given but a known target, the copy runs with save false, so SaveToFile
            // does not call back into Save.
            if (string.IsNullOrEmpty(containerPath) && !string.IsNullOrEmpty(ContainerFilename))
            {
                containerPath = ContainerFilename;
                SaveToFile(ContainerFilename, false);
            }

            // The status shows the passed path, or ContainerFilename when the copy above ran.
            MainViewModel.Instance.StatusText = "AMLContainer saved to " + containerPath;
        }

        /// <summary>
        /// Captures the static temp name first, optionally saves, and closes the package. It then
        /// copies the temp file over containerPath. If the temp file is missing, it returns with
        /// AMLContainer still null.
        /// </summary>
        internal void SaveToFile(string containerPath, bool save = true)
        {
            string temporary = _tempContainerFileName;

            if (save)
            {
                Save(containerPath);
            }

            Close();

            if (!File.Exists(temporary))
            {
                return;
            }

            File.Copy(temporary, containerPath, true);

            // The temp file is reopened, not the target, so later edits keep working on the copy.
            AMLContainer = new AutomationMLContainer(_tempContainerFileName, FileMode.Open, FileAccess.ReadWrite);
            _containerFilename = containerPath;

            // Rebuilding clears IsModified, and the notifications make the grid reread the changed
            // properties.
            LoadContentFromContainer();

            RaisePropertyChanged("ContainerFilename");
            RaisePropertyChanged("IsModified");
            RaisePropertyChanged("RootParts");
            RaisePropertyChanged("ContainerContent");
        }

        internal void Unload(bool save = true)
        {
            // Saves only when modified and saving was requested; Close always runs afterwards.
            if (IsModified & save)
            {
                Save(null);
            }

            Close();
        }

        #endregion Internal Methods

        /// <summary>
        /// Shows the collection as its count, so 3 parts reads "3 parts". The value must be an
        /// AMLContainerPartURLCollection, whatever destinationType is.
        /// </summary>
        public class PartListConverter : TypeConverter
        {
            public override object ConvertTo(ITypeDescriptorContext? context, System.Globalization.CultureInfo? culture, object? value, Type? destinationType)
            {
                return ((AMLContainerPartURLCollection)value).Count + @" parts";
            }
        }
    }
}
