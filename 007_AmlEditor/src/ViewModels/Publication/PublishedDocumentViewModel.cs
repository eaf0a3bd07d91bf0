/*
 * Tracks one document in a publishing run: its file path or server URL, whether that URL is
 * already listed on the library server, and whether it may be signed, replaced or published.
 * SetPublishUri asks the read-only server for the download URI; for the main document it then
 * scans the matching server list to set IsListed, IsPublished, CanReplace and Message.
 * ChangeFilePath renames the document and recomputes that URI. LoadVersionedDocumentFromServer
 * resolves a referenced document against the server list, falling back to a file-name match and
 * then to older local versions. It also updates the main document's ToBePublished flag. Several
 * flags are derived from others, so their setters raise change notifications for the dependent
 * properties.
 */
using Aml.Editor.MVVMBase;
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Editor.ViewModels.Publication.Conformance;
using Aml.Editor.ViewModels.Publication.Conformance.Validation;
using Aml.Engine.CAEX;
using Aml.Engine.Resources.Files;
using Aml.Engine.Services;
using Aml.Engine.Services.Model;
using Aml.Engine.Streaming;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Aml.Editor.ViewModels.Publication
{
    public class PublishedDocumentViewModel : ViewModelBase
    {
        private bool _isListed;
        private bool _isPublished;
        private string _listedVersion;
        private string _message;
        private string _name;
        private bool _replace;
        private bool _signing;
        private bool _canReplace;

        public bool CanSign
        {
            get
            {
                // Signing is offered only when the publishing target is a library type and this
                // document is not already listed on the server.
                return PublishingViewModel.IsLibraryType && !IsListed;
            }
        }

        public List<CAEXObject> VersionedLibraries { get; internal set; } = new List<CAEXObject>();

        public PublishedDocumentViewModel(string filePath, PublishingViewModel publishingViewModel)
        {
            FilePath = filePath;
            Name = Path.GetFileName(FilePath);
            PublishingViewModel = publishingViewModel;
            // Signing starts enabled for every new instance.
            Signing = true;
        }

        /// <summary>
        /// Chains to the path constructor first, then assigns CAEXDocument before
        /// DocumentIdentification is created from this instance.
        /// </summary>
        public PublishedDocumentViewModel(CAEXDocument cAEXDocument, PublishingViewModel publishingViewModel) : this(cAEXDocument.FilePath, publishingViewModel)
        {
            CAEXDocument = cAEXDocument;
            DocumentIdentification = new DocumentIdentification(this);
        }

        public DocumentIdentification DocumentIdentification { get; set; }

        public ExternalReferenceType ExternalReference { get; internal set; }

        public string FilePath { get; internal set; }

        public bool HasErrors { get; private set; }

        public bool IsListed
        {
            get
            {
                return _isListed;
            }
            set
            {
                Set(ref _isListed, value);
                // CanSign is computed from IsListed, so bindings on it must be refreshed here too.
                RaisePropertyChanged(nameof(CanSign));
            }
        }

        public bool CanReplace
        {
            get
            {
                return _canReplace;
            }
            set
            {
                Set(ref _canReplace, value);
                // Replace follows CanReplace, so allowing replacement also preselects it, and
                // disallowing it clears any earlier choice.
                Replace = value;
            }
        }

        public bool IsMainDocument { get; internal set; }

        public bool IsPublished
        {
            get
            {
                return _isPublished;
            }
            set
            {
                Set(ref _isPublished, value);
            }
        }

        public string ListedVersion 
        { 
            get { return _listedVersion; } 
            set { Set(ref _listedVersion, value); } 
        }

        public string Message 
        { 
            get 
            { 
                return _message; 
            } 
            set 
            { 
                Set(ref _message, value); 
                // HasInfo is computed from Message and needs its own notification.
                RaisePropertyChanged(nameof(HasInfo));
            } 
        }
        
        public string Name 
        { 
            get 
            { 
                return _name; 
            } 
            set 
            { 
                Set(ref _name, value); 
            } 
        }

        public string PublishedUri { get; internal set; }

        public PublishingViewModel PublishingViewModel { get; }

        public bool Replace
        {
            get
            { 
                return _replace; 
            }
            set 
            { 
                Set(ref _replace, value); 
            }
        }

        public bool Signing
        {
            get
            { 
                return _signing; 
            }
            set 
            { 
                Set(ref _signing, value); 
            }
        }

        public bool ToBePublished { get; internal set; }

        internal CAEXDocument CAEXDocument { get; set; }

        public DocumentTypeViewModel DocumentType { get; internal set; }

        internal async Task ChangeFilePath(string fileName)
        {
            Name = fileName;
            // Keeps the directory and swaps only the file name, e.g. "C:\libs\a.aml" with "b.aml"
            // becomes "C:\libs\b.aml"; the published URI depends on the file name, so it is
            // recomputed afterwards.
            FilePath = Path.Combine(Path.GetDirectoryName(FilePath), fileName);
            await SetPublishUri();
        }

        public bool HasInfo
        {
            get
            {
                 return !string.IsNullOrEmpty(Message);
            }
        }

        /// <summary>
        /// Returns null when no server entry has exactly this URL. Otherwise it points this
        /// document at the server URL, records the listed version, turns on Replace and returns the
        /// resolver's result. IsListed is set only if that result holds a document.
        /// </summary>
        private (CAEXDocument doc, string message)? LoadFromServer(List<AMLFileMetaModel> libraryDocuments, string path)
        {
            var document = libraryDocuments.FirstOrDefault(f => f.URL == path);
            if (document != null)
            {
                var result = ViewModels.MainViewModel.ReferenceResolverService?.ResolveExternalDocument(path, false);
                IsListed = result?.document != null;
                ListedVersion = document.Version;
                Replace = true;
                PublishedUri = path;
                FilePath = PublishedUri;
                Name = Path.GetFileName(FilePath);
                return result;
            }

            return null;
        }

        private string GetNormalizedFilePath(string path)
        {
            // Anything that parses as an absolute URI is returned unchanged.
            if (Uri.TryCreate(path, UriKind.Absolute, out _))
            {
                return path;
            }

            // Relative paths are resolved against the CAEX file of the editor's open document; the
            // resolved path is used only if a file exists there, otherwise the input is returned.
            var normalizedPath = ValidatorService.NormalizeFilePath(path, ViewModels.MainViewModel.Instance.CAEXDocument.CAEXFile);
            if (File.Exists(normalizedPath))
            {
                return normalizedPath;
            }
            else
            {
                return path;
            }
        }

        /// <summary>
        /// Lookup order: exact URL match, then a case-insensitive file-name match, then, if
        /// allowGetAnyVersion is set, a walk back through older local versions. On success the
        /// server copy becomes CAEXDocument, ToBePublished is set, and the main document's
        /// ToBePublished flag is updated.
        /// </summary>
        internal async Task<bool> LoadVersionedDocumentFromServer(PublishedDocumentViewModel mainDocument, bool allowGetAnyVersion = true)
        {
            var libraryDocuments = await AMLLibraryServerConfiguration.Instance.LoadLibrariesAsync(); 

            var result = LoadFromServer(libraryDocuments, ExternalReference.Path);
            if (result == null)
            {
                var oldVersionFile = Path.GetFileName(ExternalReference.Path);
                var documentByName = libraryDocuments.FirstOrDefault(d => string.Equals(d.FileName, oldVersionFile, StringComparison.OrdinalIgnoreCase));
                if (documentByName != null)
                {
                    result = LoadFromServer(libraryDocuments, documentByName.URL);
                }
            }

            if (result == null && allowGetAnyVersion)
            {
                var oldVersionPath = GetNormalizedFilePath(ExternalReference.Path);

                var resultLoaded = false;
                // Each pass replaces oldVersionPath with the first older version of the current
                // path, stepping back one version at a time. The loop stops at the first server
                // match or when no older version remains.
                while (!resultLoaded)
                {
                    var documents = DocumentStreaming.OldDocumentVersions(oldVersionPath);
                    if (!documents.Any())
                    {
                        // Gives up with a message naming the active server and marks this document
                        // as neither listed nor to be published.
                        result = (null, $"not released on {AMLLibraryServerConfiguration.ActiveServer.ServiceName}");
                        IsListed = false;
                        ToBePublished = false;
                        resultLoaded = true;
                        continue;
                    }

                    oldVersionPath = documents.First();
                    result = LoadFromServer(libraryDocuments, oldVersionPath);
                    if (result == null)
                    {
                        var oldVersionFile = Path.GetFileName(oldVersionPath);
                        var documentByName = libraryDocuments.FirstOrDefault(d => string.Equals(d.FileName, oldVersionFile, StringComparison.OrdinalIgnoreCase));
                        if (documentByName != null)
                        {
                            result = LoadFromServer(libraryDocuments, documentByName.URL);
                        }
                    }

                    // Any non-null result ends the loop, including a listed entry whose document
                    // could not be resolved.
                    resultLoaded = result != null;
                }
            }

            // Clears any previous message so that only this lookup's outcome is shown.
            Message = null;
            if (result?.doc == null)
            {
                // A failed lookup counts as an error only when the document was meant to be
                // published.
                HasErrors = ToBePublished;
                Message = result?.message;
                return false;
            }

            // The original reference path is recorded in NoReferenceToLocals.AllowedLocalUris.
            NoReferenceToLocals.AllowedLocalUris.Add(ExternalReference.Path);
            // The server copy counts as a branch when any of its external references is a
            // new-version reference.
            IsBranch = result.Value.doc.CAEXFile.ExternalReference.Any(e => e.IsNewVersionReference);
            // The main document still needs publishing unless the server copy already references
            // the main document's published URI.
            mainDocument.ToBePublished = result.Value.doc.CAEXFile.ExternalReference.All(e => e.Path != mainDocument.PublishedUri);

            CAEXDocument = result?.doc;
            ToBePublished = true;
            return true;
        }

        /// <summary>
        /// Only example files and library-reverse-feature collections are searched; every other
        /// content type gives null. Returns the server URL of the first entry whose file name
        /// matches exactly, case included, or null.
        /// </summary>
        internal static async Task<string> LoadVersionedFileFromServer(
            PublishedDocumentViewModel mainDocument, 
            AMLFileContentType contentType, 
            string fileName)
        {
            List<AMLFileMetaModel> contentDocuments = null;
            if (contentType == AMLFileContentType.AMLExample)
            {
                contentDocuments = await AMLLibraryServerConfiguration.Instance.LoadExamplesAsync();
            }
            else if (contentType == AMLFileContentType.AMLLibraryReverseFeature)
            {
                contentDocuments = await AMLLibraryServerConfiguration.Instance.LoadLibraryCollectionsAsync();
            }

            if (contentDocuments == null)
            {
                return null;
            }

            var document = contentDocuments.FirstOrDefault(d => d.FileName == fileName);
            if (document == null)
            {
                return null;
            }

            return document.URL;
        }

        private bool _isBranch;

        public bool IsBranch
        {
            get { return _isBranch; }
            set { Set(ref _isBranch, value); }
        }

        public bool IsExtendedVersion { get; internal set; }

        internal async Task SetPublishUri()
        {
            // The URI is built from the publishing content type, the bare file name and the
            // document, for CAEX edition 3.
            PublishedUri = await AMLLibraryServerConfiguration.ReadOnlyServer.GetDownloadURI(PublishingViewModel.DocumentType.ContentType, Path.GetFileName(FilePath), CAEXDocument, AMLEditionEnum.Edition3);
            if (!string.IsNullOrEmpty(PublishedUri))
            {
                if (IsMainDocument)
                {
                    await FindMainDocumentAtLibraryServer();
                }
            }
            else
            {
                // A null or empty URI leaves the listing flags untouched and only sets this
                // message.
                Message = "No document URL can be generated for the selected publication location.";
            }
        }

        /// <summary>
        /// Picks the server list by content type; any other type keeps the empty list, so nothing
        /// matches and all three flags stay false.
        /// </summary>
        private async Task FindMainDocumentAtLibraryServer()
        {
            var documentsAtLibraryServer = new List<AMLFileMetaModel>();
            Message = "";
            if (DocumentType.ContentType == AMLFileContentType.AMLLibrary)
            {
                documentsAtLibraryServer = await AMLLibraryServerConfiguration.Instance.LoadLibrariesAsync();
            }
            else if (DocumentType.ContentType == AMLFileContentType.AMLLibraryReverseFeature)
            {
                documentsAtLibraryServer = await AMLLibraryServerConfiguration.Instance.LoadLibraryCollectionsAsync();
            }
            else if (DocumentType.ContentType == AMLFileContentType.AMLExample)
            {
                documentsAtLibraryServer = await AMLLibraryServerConfiguration.Instance.LoadExamplesAsync();
            }

            IsListed = false;
            IsPublished = false;
            // Resetting CanReplace also clears Replace through its setter, so no earlier state
            // survives a new scan.
            CanReplace = false;

            if (documentsAtLibraryServer is not null)
            {
                foreach (var item in documentsAtLibraryServer)
                {
                    if (PublishedUri == item.URL)
                    {
                        IsListed = true;
                        // A listed non-library document may be overwritten, but a listed library
                        // version is final and gets a blocking message instead.
                        if (DocumentType.ContentType != AMLFileContentType.AMLLibrary)
                        {
                            CanReplace = true;
                        }
                        else
                        {
                            Message = $"This document version is already published at {PublishedUri}. It cannot be published again!";
                        }

                        return;
                    }
                }
            }
        }
    }
}
