/*
 * Builds and checks a publication file name of the form Producer_Domain_Content_AMLEdition_Release
 * for a CAEX document, and keeps the file's writer meta information in line with that name. The
 * Producer, Domain, Release and Extension setters each rebuild the name once a document type is
 * known. A changed, valid name then renames the editor's file or container path and the published
 * document. Values come from parsing the current file name, then from the read-only library server
 * configuration, which takes precedence. The meta-information helpers keep only entries whose
 * WriterVendorURL ends with this file's name or with the extension document's name.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml;

using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.Publication.Conformance;
using Aml.Editor.ViewModels.Publication.Conformance.Repair;
using Aml.Editor.ViewModels.Publication.Conformance.Validation;
using Aml.Editor.ViewModels.LibraryServer;

using Aml.Engine.AmlObjects;
using Aml.Engine.AmlObjects.Extensions;
using Aml.Engine.CAEX;
using Aml.Engine.Resources.Files;
using Aml.Engine.Services;
using System.IO;

namespace Aml.Editor.ViewModels.Publication
{
    /// <summary>
    /// The indexer implements IDataErrorInfo, so bound Domain, Producer and Release fields show
    /// their messages; IsValidFileName reuses the same checks.
    /// </summary>
    public class DocumentIdentification : MVVMBase.ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Subscribed only by the constructor that takes a PublishedDocumentViewModel, so the other
        /// constructor never triggers renaming.
        /// </summary>
        private event EventHandler? FileNameChanged;

        /// <summary>
        /// Stays null until CreateFileName runs; until then the setters do not rebuild FileName and
        /// the rename handler returns early.
        /// </summary>
        private DocumentTypeViewModel? _documentType;

        private string _domain;
        private string _fileName;
        private string _producer;
        private string _release;

        private readonly PublishedDocumentViewModel _publishedDocumentViewModel;

        /// <summary>
        /// Parsed once from the document's current file name in CreateFileName; keeping it non-null
        /// stops later calls from parsing it again and overwriting edited values.
        /// </summary>
        private AMLFileMetaModel? _fileModel;
        private bool _isVersioned;
        private string? _extension;

        /// <summary>
        /// Reports true only when the stored flag is set and the current name passes
        /// IsValidFileName, so an invalid name hides the versioned state.
        /// </summary>
        public bool IsVersioned
        {
            get { return this._isVersioned && this.IsValidFileName; }
            set { this.Set(ref _isVersioned, value); }
        }

        /// <summary>
        /// The versioned flag starts true when any external reference of the CAEX file is marked as
        /// a version reference.
        /// </summary>
        public DocumentIdentification(PublishedDocumentViewModel publishedDocumentViewModel)
        {
            this._publishedDocumentViewModel = publishedDocumentViewModel;
            this.FileNameChanged += this.DocumentIdentification_FileNameChanged;
            this.IsVersioned = publishedDocumentViewModel.CAEXDocument.CAEXFile.ExternalReference.Any(e => e.IsVersionReference);
        }

        /// <summary>
        /// Runs after every real, non-empty change of FileName; this is async void, so the caller
        /// does not wait for the published document rename.
        /// </summary>
        private async void DocumentIdentification_FileNameChanged(object? sender, EventArgs e)
        {
            if (this._documentType == null) return;
            if (this.IsValidFileName)
            {
                _ = FileName;
                // The new path keeps the old folder and extension and swaps only the name, e.g.
                // C:\work\old.amlx with FileName X gives C:\work\X.amlx.
                if (MainViewModel.Instance.IsContainer)
                {
                    var oldPath = MainViewModel.Instance.AMLContainerEditor.ContainerFilename;
                    var dir = Path.GetDirectoryName(oldPath);
                    var ext = Path.GetExtension(oldPath);
                    var newPath = Path.Combine(dir, FileName) + ext;
                    MainViewModel.Instance.AMLContainerEditor.ContainerFilename = newPath;
                }
                else
                {
                    var oldPath = MainViewModel.Instance.FilePath;
                    var dir = Path.GetDirectoryName(oldPath);
                    var ext = Path.GetExtension(oldPath);
                    var newPath = Path.Combine(dir, FileName) + ext;
                    MainViewModel.Instance.ChangeFilePath(newPath);
                }
                // The published document is told the name with .amlx for containers and .aml
                // otherwise, matching FileNameWithExtension.
                await this._publishedDocumentViewModel.ChangeFilePath(this.FileNameWithExtension);
            }
        }

        /// <summary>
        /// Returns null when the CAEX file has no extension reference, which the meta-information
        /// checks treat as having no extension document.
        /// </summary>
        internal string ExtensionDocument()
        {
            return ExtensionReference?.Path;
        }

        /// <summary>
        /// Picks the first external reference flagged as an extension reference; later ones are
        /// ignored.
        /// </summary>
        internal ExternalReferenceType ExtensionReference
        {
            get => _publishedDocumentViewModel.CAEXDocument.CAEXFile.ExternalReference.FirstOrDefault(e => e.IsExtensionReference);
        }

        /// <summary>
        /// Copies writer meta information describing the extension document into this document, and
        /// does nothing if there is no extension reference or it cannot be resolved.
        /// </summary>
        internal void AddExtensionIdentification()
        {
            var reference = this.ExtensionReference;
            if (reference == null) return;
            var extensionDocument = MainViewModel.ReferenceResolverService.ResolveExternalDocument(reference.Path, true);
            if (extensionDocument.document is null) return;
            var externalfilemodel = new AMLFileMetaModel(reference.Path, AMLFileContentType.Library);
            var amlfile = extensionDocument.document.CAEXFile.AMLFile();
            // Looks in the extension document for an entry whose WriterVendorURL ends with that
            // document's own file name, i.e. one that already identifies it.
            var meta = amlfile.GetMetaInformation().FirstOrDefault(s => !string.IsNullOrEmpty(s.WriterVendorURL) && s.WriterVendorURL.EndsWith(extensionDocument.document.CAEXFile.FileName));
            var myamlfile = this._publishedDocumentViewModel.CAEXDocument.CAEXFile.AMLFile();
            if (meta != null)
            {
                myamlfile.SetMetaInformation(meta.WriterName, meta.WriterID, meta.WriterVendor, meta.WriterVendorURL, meta.WriterVersion, meta.WriterVendor, meta.LastWritingDateTime, meta.WriterProjectTitle, meta.WriterProjectID);
            }
            else
            {
                // No such entry exists, so the identification is built from the extension's file
                // name through a temporary DocumentIdentification with a fresh writer ID and the
                // current time; project title and ID come from the extension's first entry, if
                // any.
                var originMetaInformation = amlfile.GetMetaInformation().FirstOrDefault();
                var documentIdentificationViewModel = new DocumentIdentification(externalfilemodel, extensionDocument.document);
                documentIdentificationViewModel.ProvideSourceDocumentInformation(extensionDocument.document, externalfilemodel.ContentType, out var originName, out var originVersion, out var originVendor, out var originID, out var originVendorURL);
                myamlfile.SetMetaInformation(originName, originID, originVendor, originVendorURL, originVersion, originVersion, XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Unspecified), originMetaInformation?.WriterProjectTitle, originMetaInformation?.WriterProjectID);
            }
        }

        /// <summary>
        /// Removes every meta-information entry that does not identify this file or its extension
        /// document.
        /// </summary>
        internal void DeleteUnusedMetaInformation()
        {
            var amlfile = this._publishedDocumentViewModel.CAEXDocument.CAEXFile.AMLFile();
            // ToList takes a snapshot so entries can be deleted while looping.
            foreach (var metaInformation in amlfile.GetMetaInformation().ToList())
            {
                // Entries with this fixed writer ID are always kept.
                if (metaInformation.WriterID == "916578CA-FE0D-474E-A4FC-9E1719892369") continue;
                if (this.IsAcceptedMetaInformation(metaInformation)) continue;
                amlfile.DeleteMetaInformation(metaInformation.WriterID);
            }
            // If every entry was removed, the editor's own meta information is set so the file
            // does not end up with none.
            if (!amlfile.GetMetaInformation().Any())
            {
                MetaDataInformationViewModel.SetAmlEditorMetaInformation(this._publishedDocumentViewModel.CAEXDocument.CAEXFile);
            }
        }

        /// <summary>
        /// True only for exactly one matching entry; none or two duplicates give false. The check
        /// always uses .aml, also for containers.
        /// </summary>
        internal bool HasSourceInformation()
        {
            return this._publishedDocumentViewModel.CAEXDocument.CAEXFile.AMLFile().GetMetaInformation()
                .Where(m => NormalizedPath(m.WriterVendorURL).EndsWith(this.FileName + ".aml")).Count() == 1;
        }

        /// <summary>
        /// Compares only the file-name part of the extension path, e.g. libs/Ext.aml matches a URL
        /// ending in Ext.aml.
        /// </summary>
        private bool IsExtensionMeta(MetaInformation meta, string extension)
        {
            return NormalizedPath(meta.WriterVendorURL).EndsWith(Path.GetFileName(extension));
        }

        /// <summary>
        /// With no extension reference there is nothing to describe, so the check passes.
        /// </summary>
        internal bool HasExtensionInformation()
        {
            var extension = ExtensionDocument();
            if (string.IsNullOrEmpty(extension)) return true;
            return this._publishedDocumentViewModel.CAEXDocument.CAEXFile.AMLFile().GetMetaInformation()
                .Where(m => IsExtensionMeta(m, extension)).Count() == 1;
        }

        /// <summary>
        /// Unescapes URL encoding and removes spaces, e.g. "My%20Lib.aml" becomes "MyLib.aml"; null
        /// becomes an empty string.
        /// </summary>
        private static string NormalizedPath(string path)
        {
            return Uri.UnescapeDataString(path ?? string.Empty).Replace(" ", "");
        }
        /// <summary>
        /// An entry is accepted when its normalized URL ends with FileName plus .aml, or, when an
        /// extension reference exists, with the extension document's file name. A blank URL is
        /// always rejected.
        /// </summary>
        internal bool IsAcceptedMetaInformation(MetaInformation metaInformation)
        {
            if (this._publishedDocumentViewModel is null) return false;
            if (string.IsNullOrWhiteSpace(metaInformation.WriterVendorURL)) return false;

            if (NormalizedPath(metaInformation.WriterVendorURL).EndsWith(this.FileName + ".aml"))
                return true;

            var extension = this.ExtensionDocument();
            return !string.IsNullOrEmpty(extension) && IsExtensionMeta(metaInformation, extension);            
        }

        /// <summary>
        /// Returns the second part only for exactly two dot-separated parts: "Main.Sub" gives
        /// "Sub", while "Main" or "A.B.C" give "".
        /// </summary>
        public string SubDomain
        {
            get
            {
                if (string.IsNullOrEmpty(Domain)) return "";
                var parts = Domain.Split('.');
                if (parts.Length == 2) return parts[1];
                return "";
            }
        }
        /// <summary>
        /// The text before the first dot, e.g. "A.B.C" gives "A".
        /// </summary>
        public string MainDomain => string.IsNullOrEmpty(Domain) ? "" : this.Domain.Split('.')[0];
        public string Domain
        {
            get => _domain;
            set
            {
                // Values starting with a digit are dropped silently, with no change and no
                // notification; other non-empty values pass through ConformantPascalCaseName
                // before they are stored.
                if (!string.IsNullOrEmpty(value))
                {
                    if (char.IsDigit(value[0])) return;
                    value = RepairNameIssue.ConformantPascalCaseName(value);
                }
                if (this.Set(ref _domain, value))
                {
                    // Without a published document, as in the file-model constructor, the value is
                    // only stored and neither the server nor the file name is touched.
                    if (this._publishedDocumentViewModel != null)
                    {
                        // A non-empty domain is written back to the read-only server so that
                        // CreateFileName does not overwrite it with the old server value.
                        if (!string.IsNullOrEmpty(value) && AMLLibraryServerConfiguration.ReadOnlyServer != null)
                        {
                            AMLLibraryServerConfiguration.ReadOnlyServer.Domain = value;
                        }
                        if (this._documentType != null)
                        {
                            this.CreateFileName(this._documentType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// No object-level error is ever reported; only the per-property indexer yields messages.
        /// </summary>
        public string Error => "";        
        /// <summary>
        /// Setting an equal value or an empty name raises no FileNameChanged, so no rename happens.
        /// </summary>
        public string FileName
        {
            get => _fileName;
            set
            {
                if (this.Set(ref _fileName, value))
                {
                    if (!string.IsNullOrEmpty(_fileName))
                    {
                        FileNameChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Depends on the editor's global mode: .amlx when a container is open, .aml otherwise.
        /// </summary>
        private string FileNameWithExtension
        {
            get
            {
                if (MainViewModel.Instance.IsContainer)
                {
                    return this.FileName + ".amlx";
                }
                return this.FileName + ".aml";
            }
        }

        /// <summary>
        /// Follows the same rules as Domain: digit-first values are ignored, others are normalized,
        /// and a change updates the read-only server and rebuilds the name.
        /// </summary>
        public string Producer
        {
            get => _producer;
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (char.IsDigit(value[0])) return;
                    value = RepairNameIssue.ConformantPascalCaseName(value);
                }
                if (this.Set(ref _producer, value))
                {
                    if (this._publishedDocumentViewModel != null)
                    {
                        if (!string.IsNullOrEmpty(value) && AMLLibraryServerConfiguration.ReadOnlyServer != null)
                        {
                            AMLLibraryServerConfiguration.ReadOnlyServer.Producer = value;
                        }
                        if (this._documentType != null)
                        {
                            this.CreateFileName(this._documentType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Not normalized or sent to the server; a change only rebuilds the name once a document
        /// type is known.
        /// </summary>
        public string Release
        {
            get => _release;
            set
            {
                if (this.Set(ref _release, value))
                {
                    if (this._documentType != null)
                    {
                        this.CreateFileName(this._documentType);
                    }
                }
            }
        }
        /// <summary>
        /// Becomes the suffix of the Library content part, e.g. RobotLib_Ext.
        /// </summary>
        public string Extension
        {
            get => _extension;
            set
            {
                if (this.Set(ref _extension, value))
                {
                    if (this._documentType != null)
                    {
                        this.CreateFileName(this._documentType);
                    }
                }
            }
        }
        /// <summary>
        /// Any column name other than Domain, Producer or Release yields an empty string, meaning
        /// no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == "Domain")
                {
                    if (string.IsNullOrWhiteSpace(this.Domain))
                    {
                        return "The domain must not be empty or contain only whitespace characters.";
                    }
                    if (!NameValidation.HasNameValidCharacters(this.Domain))
                    {
                        return "A domain may only contain the letters" +
                            $"[a - z], [A - Z], [-,{'.'}] as well as [0 - 9], no spaces.";
                    }
                }
                if (columnName == "Producer")
                {
                    if (string.IsNullOrWhiteSpace(this.Producer))
                    {
                        return "The producer must not be empty or contain only whitespace characters.";
                    }
                    if (!NameValidation.HasNameValidCharacters(this.Producer))
                    {
                        return "A producer prefix may only contain the letters" +
                            $"[a - z], [A - Z], [-,{'.'}] as well as [0 - 9], no spaces.";
                    }
                }
                if (columnName == "Release")
                {
                    if (string.IsNullOrWhiteSpace(Release))
                    {
                        return "The release must not be empty or contain only whitespace characters.";
                    }
                    // The release must pass the strict semantic-version parse; the message
                    // describes the MAJOR.MINOR.PATCH form.
                    if (!SemanticVersion.TryParseStrict(Release, out _))
                    {
                        return "Release version must have the MAJOR.MINOR.PATCH format. Pre-release extensions are allowed.";
                    }
                }
                return "";
            }
        }
        /// <summary>
        /// Requires CreateFileName to have set the document type, because the selected type is read
        /// here.
        /// </summary>
        internal bool IsValidFileName
        {
            get
            {
                if (!string.IsNullOrEmpty(this["Producer"])
                    || !string.IsNullOrEmpty(this["Domain"])
                    || !string.IsNullOrEmpty(this["Release"])) return false;

                // The composed name with its extension is parsed again as file metadata;
                // IsConsistent then decides validity.
                var editorFileModel = new AMLFileMetaModel(this.FileNameWithExtension, this.AMLDocumentType(this._documentType.SelectedDocumentType));
                // Library documents also need a version the parser recognizes.
                if (this._documentType.ContentType == AMLFileContentType.Library && editorFileModel.SemanticVersion == null) return false;
                // A side effect of reading this property: the parsed extension is published in
                // ExtensionDomain.
                this.ExtensionDomain = editorFileModel.Extension;
                return editorFileModel.IsConsistent;
            }
        }
        /// <summary>
        /// Set only while IsValidFileName is read, so it holds the extension from the last check.
        /// </summary>
        public string ExtensionDomain { get; private set; }

        /// <summary>
        /// Builds an identification for a document not open in the editor; with no document type
        /// and no published document, the setters only store values.
        /// </summary>
        public DocumentIdentification(AMLFileMetaModel fileModel, CAEXDocument document)
        {
            this.SetPropertiesUsingFileModel(fileModel, document);            
            // E.g. Producer AutomationML, Domain Robotics, a single library RobotLib in a CAEX 3.0
            // document and Release 1.0.0 give AutomationML_Robotics_RobotLib_AMLEd2_1.0.0,
            // assuming the setters keep these values unchanged.
            this.FileName = $"{this.Producer}_{this.Domain}_{this.Content(document, fileModel.ContentType)}_{this.AMLEdition(document)}_{this.Release}";
        }

        /// <summary>
        /// Joins Domain and the content part, e.g. Robotics_RobotLib; calling this may fill an
        /// empty Release as a side effect of Content.
        /// </summary>
        internal string? DocumentSource(CAEXDocument document, AMLFileContentType contentType)
        {
            return this.Domain + "_" + this.Content(document, contentType);
        }

        /// <summary>
        /// Produces the writer values stored for a source document: name from DocumentSource,
        /// version from Release, vendor from Producer.
        /// </summary>
        internal void ProvideSourceDocumentInformation(CAEXDocument document, AMLFileContentType contentType, out string? originName, out string? originVersion, out string? originVendor, out string? originID, out string? originVendorURL)
        {
            originName = this.DocumentSource(document, contentType);
            originVersion = this.Release;
            originVendor = this.Producer;
            // A new GUID each call, in the hyphenated "D" format without braces.
            originID = Guid.NewGuid().ToString("D");
            var source = StartPageViewModel.AMLHome + document.CAEXFile.FileName;
            // On an AML file server the URL is AMLHome followed by the file name; otherwise it is
            // the bare file name.
            if (AMLLibraryServerConfiguration.Instance.ActiveReadOnlyLibraryServer.IsAMLFileServer)
            {
                originVendorURL = source;
                return;
            }
            originVendorURL = document.CAEXFile.FileName;
        }

        /// <summary>
        /// Empty parsed values leave the current property values untouched.
        /// </summary>
        private void SetPropertiesUsingFileModel(AMLFileMetaModel fileModel, CAEXDocument document)
        {
            if (!string.IsNullOrEmpty(fileModel.Producer))
            {
                this.Producer = fileModel.Producer;
            }
            if (!string.IsNullOrEmpty(fileModel.Domain))
            {
                this.Domain = fileModel.Domain;
            }
            if (!string.IsNullOrEmpty(fileModel.Version))
            {
                // When Release is already set, CalculateRelease returns null and the parsed
                // version replaces it; when it is empty, the first root's version is preferred.
                this.Release = this.CalculateRelease(document) ?? fileModel.Version;
            }
            if (!string.IsNullOrEmpty(fileModel.Extension))
            {
                this.Extension = fileModel.Extension;
            }
        }

        /// <summary>
        /// Sets the document type, fills missing values from the file name and the read-only
        /// server, then composes FileName.
        /// </summary>
        internal void CreateFileName(DocumentTypeViewModel documentType)
        {
            this._documentType = documentType;

            // _fileModel is assigned before the properties are set, so the setters' nested calls
            // back into this method skip the parsing step.
            if (this._documentType != null && this._fileModel == null)
            {
                this._fileModel = new AMLFileMetaModel(this._publishedDocumentViewModel.CAEXDocument.CAEXFile.FileName, this.AMLDocumentType(this._documentType.SelectedDocumentType));
                this.SetPropertiesUsingFileModel(this._fileModel, this._publishedDocumentViewModel.CAEXDocument);
            }

            // Server values take precedence: a non-empty, different server producer or domain
            // replaces the local one, and each such assignment re-enters this method through the
            // setter.
            if (AMLLibraryServerConfiguration.ReadOnlyServer != null)
            {
                if (this.Producer != AMLLibraryServerConfiguration.ReadOnlyServer.Producer && !string.IsNullOrEmpty(AMLLibraryServerConfiguration.ReadOnlyServer.Producer))
                {
                    this.Producer = AMLLibraryServerConfiguration.ReadOnlyServer.Producer;
                }
                else
                {
                    // When the server producer is not used, an AML file server forces the producer
                    // AutomationML.
                    if (AMLLibraryServerConfiguration.IsAMLFileServer)
                    {
                        if (this.Producer != "AutomationML")
                        {
                            this.Producer = "AutomationML";
                        }
                    }
                }
                if (this.Domain != AMLLibraryServerConfiguration.ReadOnlyServer.Domain && !string.IsNullOrEmpty(AMLLibraryServerConfiguration.ReadOnlyServer.Domain))
                {
                    this.Domain = AMLLibraryServerConfiguration.ReadOnlyServer.Domain;
                }
            }

            // Composed last, so any nested rebuilds from the setters above are overwritten with
            // the final values.
            this.FileName = $"{this.Producer}_{this.Domain}_{this.Content(this._publishedDocumentViewModel.CAEXDocument)}_{this.AMLEdition(this._publishedDocumentViewModel.CAEXDocument)}_{this.Release}";
        }

        /// <summary>
        /// Maps the editor's selection to the parser's content type; any unlisted value is treated
        /// as Example.
        /// </summary>
        internal AMLFileContentType AMLDocumentType(DocumentTypeEnum selectedDocumentType)
        {
            switch (selectedDocumentType)
            {
                case DocumentTypeEnum.Library:
                    return AMLFileContentType.Library;
                case DocumentTypeEnum.Example:
                    return AMLFileContentType.Example;
                case DocumentTypeEnum.LibraryCollection:
                    return AMLFileContentType.LibraryCollection;
                default:
                    return AMLFileContentType.Example;
            }
        }

        /// <summary>
        /// CAEX 2.15 documents are edition 1 and all other schemas edition 2.
        /// </summary>
        private string AMLEdition(CAEXDocument document)
        {
            return document.Schema == CAEXDocument.CAEXSchema.CAEX2_15 ? "AMLEd1" : "AMLEd2";
        }

        /// <summary>
        /// Returns the first root item's version only while Release is empty; otherwise it returns
        /// null.
        /// </summary>
        private string? CalculateRelease(CAEXDocument document)
        {
            var root = document.CAEXFile.FirstOrDefault();

            if (string.IsNullOrEmpty(this.Release) && root != null)
            {
                return root.Version;
            }
            return null;
        }

        /// <summary>
        /// Content part from the selected document type; without one it returns "".
        /// </summary>
        internal string? Content(CAEXDocument document)
        {
            var root = document.CAEXFile.FirstOrDefault();

            // Example documents return before the Release fill-in below, so their Release may stay
            // empty.
            if (this._documentType == null) return "";
            if (this._documentType.SelectedDocumentType == DocumentTypeEnum.Example)
            {
                return "Example";
            }
            // Fills an empty Release from the first root item's version as a side effect.
            if (string.IsNullOrWhiteSpace(this.Release))
            {
                Release = CalculateRelease(document) ?? root?.Version;
            }
            if (this._documentType.SelectedDocumentType == DocumentTypeEnum.Library)
            {
                // Anything other than exactly one root item, including none, yields Libraries or
                // Libraries_Extension.
                if (document.CAEXFile.Count() != 1)
                {
                    return
                        string.IsNullOrEmpty(this.Extension) ? "Libraries" :
                        "Libraries_" + this.Extension;
                }
                return
                    string.IsNullOrEmpty(this.Extension) ? $"{root.TagName}" :
                    $"{root.TagName}_" + this.Extension;
            }
            return "LibraryCollection";
        }

        /// <summary>
        /// Same rules as the other overload, but driven by an explicit content type, so it also
        /// works before any document type is set.
        /// </summary>
        internal string Content(CAEXDocument document, AMLFileContentType contentType)
        {
            var root = document.CAEXFile.FirstOrDefault();

            if (contentType == AMLFileContentType.Example)
            {
                return "Example";
            }
            if (string.IsNullOrWhiteSpace(this.Release))
            {
                Release = CalculateRelease(document) ?? root?.Version;
            }
            if (contentType == AMLFileContentType.Library)
            {
                if (document.CAEXFile.Count() == 1)
                {
                    return
                        string.IsNullOrEmpty(this.Extension) ? $"{root.TagName}" :
                        $"{root.TagName}_" + this.Extension;
                }
                return
                    string.IsNullOrEmpty(this.Extension) ? "Libraries" :
                    "Libraries_" + this.Extension;
            }
            return "LibraryCollection";
        }
        /// <summary>
        /// True when the first dot-part of the given name equals the main domain, e.g. Domain
        /// Robotics.Arm and part Robotics.Gripper; an empty Domain always gives false.
        /// </summary>
        internal bool IsValidDomainName(string part)
        {
            if (!string.IsNullOrEmpty(this.Domain))
            {
                var nameParts = this.Domain.Split('.');
                var mainDomain = nameParts[0];
                var testparts = part.Split('.');
                if (testparts[0] == mainDomain)
                {
                    return true;
                }
            }
            return false;
        }                
    }
}
