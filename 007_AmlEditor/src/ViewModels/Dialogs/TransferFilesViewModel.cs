/*
 * Drives a dialog that copies AutomationML content from one library server to another: library
 * documents, example documents and containers, library collections and the signature key file.
 * When enabled, it rewrites external-reference URLs from source to target locations and rebuilds
 * the target's library and class catalogues. StartCommand runs StartExecute, which resolves the
 * source, read-target and write-target servers into fields, builds a source-to-target URL map and
 * loads the source library catalogue. It then starts the copy tasks and awaits them in order. Each
 * step logs to LogViewer and sets the shared _hasError flag on failure, and EndTransfer reports
 * the outcome and clears it. ProgressBar and LogViewer are assigned from outside and must be set
 * before the command runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Editor.Logger;
using Aml.Engine.Services.Interfaces;
using Aml.Engine.Services.Model;
using Aml.Editor.Util;
using Aml.Editor.Views.Controls;
using Aml.Editor.Plugin.Contracts;
using Aml.Engine.XML;
using System.Net.Http;
using System.Windows.Threading;
using System.Collections.Specialized;
using Aml.Engine.CAEX;
using Aml.Engine.AmlObjects;
using Aml.Engine.Resources.Catalogue;
using System.Text.Json;
using Aml.Engine.Services.LibraryService;
using System.Text;
using Aml.Editor.ViewModels.CAEXEditors;

namespace Aml.Editor.ViewModels.Dialogs
{
    /// <summary>
    /// Bound to the transfer dialog; the constructor captures source and target from the admin view
    /// model and shows which categories will and will not be copied.
    /// </summary>
    public class TransferFilesViewModel : DialogViewModel
    {
        /// <summary>
        /// Gets one entry for each library document processed with URL redirection on, mapping its
        /// source download URL to its read URL on the target; StartExecute resets the list and
        /// writes it to the redirect table file.
        /// </summary>
        List<ExternalRedirection> _externalRedirections = new();
        private string _information;
        private string _progressMessage;
        private bool _redirectURLs;
        private bool _saveRedirect;
        /// <summary>
        /// Shared failure flag set by the copy steps; StartExecute checks it between phases to stop
        /// early, and EndTransfer picks the error or success message from it and then clears it.
        /// </summary>
        bool _hasError;
        private RelayCommand<object> _startCommand;
        private bool _viewLog;
        /// <summary>
        /// Availability flags read from fixed positions of the target's FolderInformationList: 0
        /// libraries, 1 library collections, 2 examples, 3 library catalogue, 4 class catalogue, 5
        /// signature keys. The list needs at least six entries, or indexing throws.
        /// </summary>
        private bool LibrariesTargetExist => _target.FolderInformationList[0].TargetExist;
        private bool LibrariesSourceExist => _target.FolderInformationList[0].SourceExist;
        private bool ExamplesTargetExist => _target.FolderInformationList[2].TargetExist;
        private bool ExamplesSourceExist => _target.FolderInformationList[2].SourceExist;
        private bool LibraryCollectionsTargetExist => _target.FolderInformationList[1].TargetExist;
        private bool LibraryCollectionsSourceExist => _target.FolderInformationList[1].SourceExist;
        private bool LibraryCatalogTargetExist => _target.FolderInformationList[3].TargetExist;
        private bool LibraryCatalogSourceExist => _target.FolderInformationList[3].SourceExist;
        private bool ClassCatalogTargetExist => _target.FolderInformationList[4].TargetExist;
        private bool ClassCatalogSourceExist => _target.FolderInformationList[4].SourceExist;
        private bool SignTargetExist => _target.FolderInformationList[5].TargetExist;
        private bool SignSourceExist => _target.FolderInformationList[5].SourceExist;

        /// <summary>
        /// Builds a warning line for each category that the source has but the target lacks, so the
        /// user sees what will be skipped. For the two catalogues it also notes the reverse case,
        /// where the target catalogue is created from the transferred libraries.
        /// </summary>
        private void CheckTargets()
        {
            StringBuilder infoMessage = new();
            if (LibrariesSourceExist && !LibrariesTargetExist)
            {
                infoMessage.AppendLine("Library documents are not copied. A target profile is missing");
            }
            if (ExamplesSourceExist && !ExamplesTargetExist)
            {
                infoMessage.AppendLine("Example documents are not copied. A target profile is missing");
            }
            if(LibraryCollectionsSourceExist && !LibraryCollectionsTargetExist)
            {
                infoMessage.AppendLine("Library collection documents are not copied. A target profile is missing");
            }
            if (LibraryCatalogSourceExist && !LibraryCatalogTargetExist)
            {
                infoMessage.AppendLine("Libraries are not registered. A target profile for library catalogue is missing");
            }
            if (!LibraryCatalogSourceExist && LibraryCatalogTargetExist)
            {
                infoMessage.AppendLine("Libraries are registered. A new library catalogue will be created");
            }
            if (ClassCatalogSourceExist && !ClassCatalogTargetExist)
            {
                infoMessage.AppendLine($"Classes are not registered. A target profile for class catalogue is missing");
            }
            if (!ClassCatalogSourceExist && ClassCatalogTargetExist)
            {
                infoMessage.AppendLine($"Classes are registered. New class catalogues will be created");
            }
            if (SignSourceExist && !SignTargetExist)
            {
                infoMessage.AppendLine("Key files are not transferred. A target profile is missing");
            }
            // Appends to Information only when a warning exists, so the transfer header set by the
            // constructor stays the first line.
            if (infoMessage.Length > 0)
            {
                Information += $"\n{infoMessage}";
            }

        }

        /// <summary>
        /// Defaults turn on URL redirection, saving the redirect table and the log view.
        /// Information must be set before CheckTargets runs, because CheckTargets appends to it.
        /// </summary>
        public TransferFilesViewModel(AMLLibraryServerAdminViewModel serverAdminViewModel) : base()
        {
            RedirectURLs = true;
            SaveRedirect = true;
            ViewLog = true;
            // The source is the admin view model's SelectedRedirected server; the target's
            // FolderInformationList drives every availability check in this class.
            _source = serverAdminViewModel.SelectedRedirected;
            _target = serverAdminViewModel;
            _hasError = false;
            Information = $"Transfer from {_source.ExtendedServiceName} to {_target.Service.ExtendedServiceName}.";
            CheckTargets();
        }

        public string Information
        {
            get => _information;
            set => Set(ref _information, value);
        }

        public string ProgressMessage
        {
            get => _progressMessage;
            set => Set(ref _progressMessage, value);
        }
        public bool RedirectURLs
        {
            get => _redirectURLs;
            set => Set(ref _redirectURLs, value);
        }
        public bool ViewLog
        {
            get => _viewLog;
            set => Set(ref _viewLog, value);
        }

        public bool SaveRedirect
        {
            get => _saveRedirect;
            set => Set(ref _saveRedirect, value);
        }

        /// <summary>
        /// Created lazily once; StartCanExecute disables it after the first start.
        /// </summary>
        public ICommand StartCommand =>
            _startCommand ??= new RelayCommand<object>(StartCanExecute, StartExecute);

        /// <summary>
        /// Set by BeginTransfer and not reset anywhere here, so one dialog instance runs one
        /// transfer.
        /// </summary>
        bool _isStarted;
        private AMLLibraryServerViewModel _source;
        private AMLLibraryServerAdminViewModel _target;

        private bool StartCanExecute(object arg) => !_isStarted;

        /// <summary>
        /// Updated directly by ReportProgress on its own dispatcher; it must be assigned before a
        /// library transfer reports progress.
        /// </summary>
        public System.Windows.Controls.ProgressBar ProgressBar { get; internal set; }

        /// <summary>
        /// Copies the signature key file. It checks that both servers have signature data profiles
        /// and can be accessed, downloads the source stream into memory and uploads it to the
        /// target as Signature.key.json. Returns (true, null) on success and also when the source
        /// has no key file; otherwise it returns false with a message that StartExecute appends to
        /// ProgressMessage.
        /// </summary>
        private async Task<(bool, string)> CopySignatureKeyFileAsync()
        {
            var source = _source.LibraryServer.SignatureData;
            var target = _target.Service.LibraryServer.SignatureData;
            // These configuration and access checks return a message without logging or setting
            // _hasError; only the returned tuple carries these failures.
            if(source == null || target == null)
            {
                return (false, "No configuration for Signature data");
            }
            if (!_source.CanAccessData(source))
            {
                return (false, $"No connection to {_source.ServiceNameRights}");
            }
            if (!_target.Service.CanAccessData(target))
            {
                return (false, $"No connection to {_target.Service.ServiceNameRights}");
            }
            try
            {
                var libraryService = await _source.GetLibraryService();
                if (libraryService == null)
                {
                    LogViewer.Write("Signature Keyfile: ", StringStyleEnum.errorHeader);
                    LogViewer.WriteLine($"Connection to {_source.ServiceName} failed", StringStyleEnum.errorText);
                    _hasError = true;
                    return (false, $"Connection to {_source.ServiceName} failed");
                }
                // A null stream means no key file exists on the source; this is logged as
                // information and counted as success.
                using var responseStream = await libraryService.GetStreamAsync(source);
                if(responseStream == null)
                {
                    LogViewer.Write("Signature Keyfile: ", StringStyleEnum.label);
                    LogViewer.WriteLine($"A key file was not found and not transferred.");
                    return (true, null);
                }
                // Rewinds a seekable response so the copy starts from the first byte.
                if (responseStream.CanSeek)
                {
                    responseStream.Seek(0, SeekOrigin.Begin);
                }
                // Buffers the content so the upload does not depend on the response stream, which
                // the using declaration disposes at the end of the method. Position is reset to 0
                // so PutStreamAsync reads from the start.
                var ms = new MemoryStream();
                await responseStream.CopyToAsync(ms);
                ms.Position = 0;
                var libraryServiceTarget = await _target.Service.GetLibraryService();
                if (libraryServiceTarget == null)
                {
                    LogViewer.Write("Signature Keyfile: ", StringStyleEnum.errorHeader);
                    LogViewer.WriteLine($"Connection to {_target.ServiceName} failed", StringStyleEnum.errorText);
                    _hasError = true;
                    return (false, $"Connection to {_target.ServiceName} failed");
                }
                var result = await libraryServiceTarget.PutStreamAsync(target, "Signature.key.json", ms, false);
                if (!result.Item1)
                {
                    LogViewer.Write("Signature Keyfile: ", StringStyleEnum.errorHeader);
                    LogViewer.WriteLine($"Upload to {_target.ServiceName} failed {result.Item2}", StringStyleEnum.errorText);
                    _hasError = true;
                    return (false, $"Upload to {_target.ServiceName} failed");
                }
                return (true, null);
            }
            catch (Exception ex)
            {
                // Exceptions are written to the text logger and the log view and returned as the
                // message; this path does not set _hasError.
                LoggerService.GetTextLogger()?.WriteException(ex);
                LogViewer.Write("Signature Keyfile: ", StringStyleEnum.errorHeader);
                LogViewer.WriteLine($"{ex.Message}", StringStyleEnum.errorText);
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// Copies the example files of each source example profile that has a matching target
        /// profile; GetData returns null otherwise, and that profile is skipped. ZIP files go
        /// through CopyExampleContainerAsync, and other files are loaded as CAEX documents,
        /// optionally redirected and uploaded. Returns the number of successful uploads, each
        /// adding 1.
        /// </summary>
        private async Task<int> CopyExampleFilesAsync(NameValueCollection urlMap)
        {
            int successfulTransfers = 0;
            foreach (var sourceData in sourceServer.LibraryServer.ExampleData)
            {
                var targetData = targetServer.LibraryServer.GetData(sourceData);
                if(targetData != null)
                {
                    var exampleFilesResult = await sourceServer.GetFilesAsync(sourceData);
                    var exampleFiles = exampleFilesResult.Item1;

                    for (var i = 0; i < exampleFiles.Count; i++)
                    {
                        var file = exampleFiles[i];
                        if(file.FileType == Engine.Resources.Files.AMLFileType.ZIPFile)
                        {
                            successfulTransfers += await CopyExampleContainerAsync(file, targetData, urlMap);
                        } else
                        {
                            var sourceLibraryService = await sourceServer.GetLibraryService();
                            // A missing source service, or a file that does not load as a
                            // CAEXDocument, gives null; that file is then skipped without logging
                            // or counting.
                            var loadedFile = sourceLibraryService == null ? null : (await sourceLibraryService.LoadAMLFileAsync(file)) as CAEXDocument;
                            if (loadedFile != null)
                            {
                                if (RedirectURLs)
                                {
                                    RedirectURLsInDocument(loadedFile, urlMap);
                                }
                                successfulTransfers += await Upload(loadedFile, "Example", targetData);
                            }
                        }
                        
                    }

                    // The listing error is logged after the returned files are processed, so a
                    // partial listing still transfers what it contains.
                    if(exampleFilesResult.Item2 != null)
                    {
                        _hasError = true;
                        LogViewer.WriteLine(exampleFilesResult.Item2, StringStyleEnum.errorText);
                    }
                }
            }
            return successfulTransfers;
        }

        /// <summary>
        /// Transfers a ZIP-type example. It downloads the file to the temp folder under the same
        /// name and, when redirection is on and something changed, rewrites URLs in the container's
        /// root document. It then saves the container and uploads the saved file. Returns 1 on
        /// success and 0 otherwise; an unavailable source or target service returns 0 without
        /// logging.
        /// </summary>
        private async Task<int> CopyExampleContainerAsync(Aml.Engine.Resources.Files.AMLFileMetaModel fileModel, AMLLibraryServerDataProfile targetData, NameValueCollection urlMap)
        {
            try
            {
                var libraryService = await sourceServer.GetLibraryService();
                if (libraryService == null)
                {
                    return 0;
                }
                var stream = await libraryService?.GetStreamAsync(fileModel.URL);
                var tempDirectory = Path.GetTempPath();
                var containerFilename = Path.GetFileName(fileModel.FilePath);
                // File.Create replaces any existing file at this temp path.
                var containerFilePath = Path.Combine(tempDirectory, containerFilename);
                // The file is written and closed before AutomationMLContainer opens it;
                // File.Create opens the file without sharing, so the handle must be released
                // first.
                using (var fileStream = File.Create(containerFilePath)) 
                {
                    await stream.CopyToAsync(fileStream);
                    stream.Close();
                    fileStream.Close();
                }
                using (var amlContainer = new AutomationMLContainer(containerFilePath, FileMode.Open, FileAccess.ReadWrite))
                {
                    if (RedirectURLs)
                    {
                        using (var rootStream = amlContainer.RootDocumentStream())
                        {
                            // The root document is parsed from the container's root stream, and
                            // the stream is rewritten only when RedirectURLsInDocument reports a
                            // change.
                            var doc = CAEXDocument.LoadFromStream(rootStream, false);
                            if (RedirectURLsInDocument(doc, urlMap))
                            {
                                var res = doc.SaveToStream(true) as MemoryStream;
                                // The stream is cut to zero length before the saved document is
                                // written, so a shorter new document leaves no trailing bytes of
                                // the old one. A stream that cannot seek is written at its current
                                // position instead.
                                if (rootStream.CanSeek)
                                {
                                    rootStream.Seek(0, SeekOrigin.Begin);
                                    rootStream.SetLength(0);
                                }

                                res?.WriteTo(rootStream);
                            }

                        }
                    }
                    // Save runs whether or not anything changed; the using block then disposes the
                    // container so the file can be reopened for the upload.
                    amlContainer.Save();
                }
                using (var fileStream = File.Open(containerFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var libraryServiceTarget = await targetServer.GetLibraryService();
                    if (libraryServiceTarget == null)
                    {
                        return 0;
                    }
                    var result = await libraryServiceTarget.PutStreamAsync(targetData, containerFilename, fileStream, true);
                    var ok = result.Item1;
                    var message = result.Item2;
                    LogViewer.Write("Example containerfile: ", StringStyleEnum.label);
                    if (ok)
                    {
                        LogViewer.WriteLine($"Transfer of {containerFilename} successful");
                        return 1;
                    }
                    LogViewer.WriteLine($"Transfer of {containerFilename} failed", StringStyleEnum.errorText);
                    LogViewer.WriteLine(message, StringStyleEnum.errorText);
                    _hasError = true;
                    return 0;
                }
            }
            catch (System.Exception ex)
            {
                LogViewer.WriteLine(ex.Message, StringStyleEnum.errorText);
                LoggerService.GetTextLogger().WriteException(ex);
                _hasError = true;
                return 0;
            }
            
        }

        /// <summary>
        /// Uploads one document to the given target profile through targetServer and logs the
        /// outcome under the documentType label. Returns 1 on success, and 0 on failure, which also
        /// sets _hasError; callers add these values up.
        /// </summary>
        private async Task<int> Upload(CAEXDocument caexDocument, string documentType, AMLLibraryServerDataProfile dataProfile)
        {
            var result = await targetServer.UploadDocumentAsync(caexDocument, dataProfile, true);
            // The label and result lines are written under _lockView so that messages from
            // interleaved copy tasks cannot come between a label and its result.
            lock (_lockView)
            {
                LogViewer.Write($"{documentType} Document: ", StringStyleEnum.label);
                if (result.Item1)
                {
                    LogViewer.WriteLine($"Transfer of {caexDocument.CAEXFile.FileName} successful");
                    return 1;
                }
                LogViewer.WriteLine($"Transfer of {caexDocument.CAEXFile.FileName} failed", StringStyleEnum.errorText);
                LogViewer.WriteLine($"{result.Item2}", StringStyleEnum.errorText);
                _hasError = true;
                return 0;
            }
        }

        /// <summary>
        /// Follows the same pattern as the example copy, for library collections. Each source
        /// profile with a target counterpart is loaded, and every CAEXDocument in it is optionally
        /// redirected and uploaded; other entries are skipped. A load error is logged and sets
        /// _hasError after the loaded documents are processed.
        /// </summary>
        private async Task<int> CopyLibraryCollectionFilesAsync(NameValueCollection urlMap)
        {
            int successfulTransfers = 0;
            foreach (var sourceData in sourceServer.LibraryServer.LibrayCollectionData)
            {
                var targetData = targetServer.LibraryServer.GetData(sourceData);
                if (targetData != null)
                {
                    var libraryFilesResult = await sourceServer.LoadLibraryCollectionsAsync(sourceData);
                    var libraryFiles = libraryFilesResult.Item1;

                    for (var i = 0; i < libraryFiles.Count; i++)
                    {
                        var libraryFile = libraryFiles[i];
                        if (libraryFile is CAEXDocument caexDocument)
                        {
                            if (RedirectURLs)
                            {
                                RedirectURLsInDocument(caexDocument, urlMap);
                            }
                            successfulTransfers+= await Upload(caexDocument, "Library Collection", targetData);
                        }
                    }


                    if (libraryFilesResult.Item2 != null)
                    {
                        _hasError = true;
                        LogViewer.WriteLine(libraryFilesResult.Item2, StringStyleEnum.errorText);
                    }
                }
            }
            return successfulTransfers;
        }

        /// <summary>
        /// Copies all library documents in two passes. The first pass lists the files of every
        /// source library profile to get totalCount for progress. The second loads each profile's
        /// libraries, renames each document to its download file name, records redirections and
        /// catalogue versions, and uploads it. Afterwards, when the target has a library catalogue
        /// and at least one upload succeeded, class catalogues and the library catalogue are
        /// transferred. Returns the number of successful uploads.
        /// </summary>
        private async Task<int> CopyLibraryFilesAsync(NameValueCollection urlMap, PublicLibraryCatalog sourceCatalog, IProgress<int> progress)
        {
            var successfulTransfers = 0;
            var publishCatalog = LibraryCatalogTargetExist;
            // A fresh catalogue is built only from the uploaded libraries and later replaces the
            // target's catalogue in TransferLibraryCatalogAsync.
            var targetLibraryCatalog = new PublicLibraryCatalog();
            var uploadSuccess = new HashSet<string>();

            //total documents
            var totalCount = 0;
            var files = new Dictionary<AMLLibraryServerDataProfile, List<Engine.Resources.Files.AMLFileMetaModel>>();
            foreach (var sourceData in sourceServer.LibraryServer.LibraryData)
            {
                var result = await sourceServer.GetFilesAsync(sourceData);
                files[sourceData] = result.Item1;
                if (result.Item2 != null)
                {
                    LogViewer.WriteLine(result.Item2, StringStyleEnum.errorText);
                    _hasError = true;
                }
                totalCount += files[sourceData].Count;
            }

            var tempCount = 0;
            //now copy the files and register them in the library catalogue
            foreach (var sourceData in sourceServer.LibraryServer.LibraryData)
            {
                // Profiles with no files are skipped. If every profile is empty, totalCount is 0
                // and no progress is reported, so the divisions below never run with a zero
                // divisor.
                if(files[sourceData].Count ==0) { continue; }
                var targetData = targetServer.LibraryServer.GetData(sourceData);
                // Without a matching target profile, the profile's files are counted as processed
                // so the bar still moves; for example, skipping 10 of 40 files reports 10 * 100 /
                // 40 = 25.
                if (targetData == null) 
                {
                    tempCount += files[sourceData].Count;
                    progress.Report(tempCount * 100 / totalCount);
                    continue; 
                }
                var librayFilesResult = await sourceServer.LoadLibrariesAsync(sourceData);
                var libraryFiles = librayFilesResult.Item1;
                for(int i = 0;i < libraryFiles.Count;i++)
                {
                    var libraryFile = libraryFiles[i];
                    if(libraryFile is CAEXDocument caexDocument)
                    {
                        //adapt the file name to the downloaded files name (the library version in the catalog need to be adapted...)
                        var urlFilename = Path.GetFileName(files[sourceData][i].URL);
                        // Position i in libraryFiles is matched to position i in the listing from
                        // the first pass, so both calls must return the files in the same order.
                        // For example, a listing URL ending in Lib_1.2.aml sets the document's
                        // FileName to Lib_1.2.aml.
                        if(urlFilename != caexDocument.CAEXFile.FileName)
                        {
                            caexDocument.CAEXFile.FileName = urlFilename;
                        }


                        // The read URL comes from the target's read profile, not the write
                        // profile, and serves both as the redirection address and as the catalogue
                        // download link.
                        var readTargetData = readTargetServer.LibraryServer.GetData(targetData);
                        var readUrl = await readTargetServer.GetDownloadUriFromData(readTargetData, urlFilename);
                        
                        // Redirection entries are recorded only when URL rewriting is on, so the
                        // redirect table stays empty otherwise.
                        if (RedirectURLs)
                        {
                            RedirectURLsInDocument(caexDocument, urlMap);
                            _externalRedirections.Add(new ExternalRedirection() { ExternalAddress = files[sourceData][i].URL, RedirectionAddress = readUrl });
                        }
                        if (publishCatalog)
                        {
                            RegisterLibraryVersions(targetLibraryCatalog, caexDocument, readUrl);
                        }
                        successfulTransfers += await Upload(caexDocument, "Library", targetData);
                        // Progress counts every CAEX document reached in this loop, whether or not
                        // its upload succeeded. Entries that did not load as CAEXDocument are not
                        // added to tempCount, and the report after the loop repeats the current
                        // value.
                        progress.Report(++tempCount * 100 / totalCount);

                        // When the target has a class catalogue, each processed document is passed
                        // to UpdateClassRepositories, whatever the outcome of its upload.
                        if (ClassCatalogTargetExist)
                        {
                            await targetServer.UpdateClassRepositories(caexDocument, true);
                        }
                    }
                }

                if (librayFilesResult.Item2 != null)
                {
                    LogViewer.WriteLine(librayFilesResult.Item2, StringStyleEnum.errorText);
                    _hasError = true;
                }
                progress.Report(tempCount * 100 / totalCount);
            }

            //library catalog
            if (publishCatalog && successfulTransfers > 0)
            {
                //class catalog
                if (ClassCatalogTargetExist)
                {
                    // Class catalogues are handled only inside this block, so they depend on a
                    // target library catalogue and at least one successful library upload. Source
                    // catalogues are uploaded one by one when they exist; a failed upload is
                    // logged and the rest continue.
                    LogViewer.Write("Class Catalogues: ", StringStyleEnum.label);
                    ClassRepository[] sourceRepositories = Array.Empty<ClassRepository>();
                    if (ClassCatalogSourceExist)
                    {
                        LogViewer.WriteLine($"Loading Catalogues from {sourceServer.ServiceName}");
                        sourceRepositories = await sourceServer.LoadAllRepositoriesAsync();
                        if (sourceRepositories.Length > 0)
                        {
                            foreach (var sourceRepository in sourceRepositories)
                            {
                                var currentResult = await targetServer.UploadClassRepository(sourceRepository);
                                if (!currentResult.Item1)
                                {
                                    LogViewer.Write("Class Registration ERROR: ", StringStyleEnum.errorHeader);
                                    LogViewer.WriteLine($"{currentResult.Item2}", StringStyleEnum.errorText);
                                    _hasError = true;
                                    continue;
                                }
                                LogViewer.WriteLine($"Catalogue {sourceRepository.RepositoryType} successfully transferred");
                            }
                        }
                    }
                    // Reached when the source has no class catalogue profile or returned none; the
                    // target's catalogues are then recalculated by UploadClassRepositories.
                    if (sourceRepositories.Length == 0)
                    {
                              LogViewer.WriteLine($"No Class Catalogues exist on {sourceServer.ServiceName}.");
                        LogViewer.WriteLine($"Class catalogues are recalculated.");
                        var eventArgs = await targetServer.UploadClassRepositories();
                        if (eventArgs.Item1 == false)
                        {
                            LogViewer.Write("Class Registration ERROR: ", StringStyleEnum.errorHeader);
                            LogViewer.WriteLine($"{eventArgs.Item2}", StringStyleEnum.errorText);
                            _hasError = true;
                        }
                        else
                        {
                            LogViewer.WriteLine($"Class Catalogues successfully recalculated");
                        }
                    }
                }

                //library catalog
                if (LibraryCatalogTargetExist)
                {
                    // publishCatalog was read from this same flag at the start. sourceCatalog is
                    // null when the source has no catalogue profile, and then no signatures are
                    // carried over.
                    if (await TransferLibraryCatalogAsync(targetLibraryCatalog, sourceCatalog, uploadSuccess, targetServer))
                    {
                        LogViewer.WriteLine("Library Catalog Updated!");
                    }
                }
            }

            // Compares uploads with the listed total, so failed uploads, skipped profiles and
            // non-CAEX entries all count as missing; for example, 38 uploads out of 40 logs "2 of
            // 40".
            if (successfulTransfers < totalCount)
            {
                LogViewer.WriteLine($"{totalCount - successfulTransfers} of {totalCount} could not transferred!", StringStyleEnum.errorText);
                _hasError = true;
            }
            return successfulTransfers;
        }

        /// <summary>
        /// Installs the newly built catalogue on the target server, copies the source public key
        /// and signatures onto matching versions, and uploads the catalogue. A target version
        /// matches the first source version with the same LibraryName(), Version and CAEXVersion.
        /// Returns false and sets _hasError when the upload returns a non-empty message.
        /// </summary>
        private async Task<bool> TransferLibraryCatalogAsync(PublicLibraryCatalog targetCatalog, PublicLibraryCatalog sourceCatalog, HashSet<string> uploadSuccess, AMLLibraryServerViewModel targetServer)
        {
            LogViewer.Write("Library Catalogue: ", StringStyleEnum.label);
            targetServer.LibraryCatalog = targetCatalog;
            if (sourceCatalog != null)
            {
                targetCatalog.PublicKey = sourceCatalog.PublicKey;
                var targetVersions = targetCatalog.LibraryTypes.SelectMany(l => l.Libraries).SelectMany(l => l.Versions).ToList();
                var sourceVersions = sourceCatalog.LibraryTypes.SelectMany(l => l.Libraries).SelectMany(l => l.Versions).ToLookup(v => v.LibraryName());
                foreach (var targetVersion in targetVersions)
                {
                    var sourceVersion = sourceVersions[targetVersion.LibraryName()].FirstOrDefault(s => s.Version == targetVersion.Version && s.CAEXVersion == targetVersion.CAEXVersion);
                    if (sourceVersion != null)
                    {
                        targetVersion.Signature = sourceVersion.Signature;
                    }

                    // The source revision chain is copied level by level: each new target revision
                    // takes the source revision's signature and the download links of the level
                    // above it, and RelatedLibraryVersion always points at the top target version.
                    // Without a matching source version the loop does not run.
                    var sourceRevision = sourceVersion?.Revision;
                    ISignedLibraryVersion targetRevision = targetVersion;
                    while (sourceRevision != null)
                    {
                        targetRevision.Revision = new PublicLibraryCatalog.LibraryRevision
                        {
                            DownloadLinks = targetRevision.DownloadLinks,
                            RelatedLibraryVersion = targetVersion,
                            Signature = sourceRevision.Signature
                        };
                        sourceRevision = sourceRevision.Revision;
                        targetRevision = targetRevision.Revision;
                    }
                }
            }

            // A null or empty result from UploadLibraryCatalogAsync means success; any other text
            // is the error message.
            var result = await targetServer.UploadLibraryCatalogAsync();
            if (!string.IsNullOrEmpty(result))
            {
                LogViewer.Write("ERROR Upload Library Catalog: ", StringStyleEnum.errorHeader);
                LogViewer.WriteLine($"{result}", StringStyleEnum.errorText);
                _hasError = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds one catalogue version for each library element enumerated from the document's
        /// CAEXFile, grouped by the element's tag name and then its name. Each version carries the
        /// version, CAEX schema version, AML edition, description and the given download URL.
        /// Nothing here checks for an equal existing version, so registering the same document
        /// twice adds two entries.
        /// </summary>
        private void RegisterLibraryVersions(PublicLibraryCatalog libraryCatalog, CAEXDocument caexDocument, string url)
        {
            foreach (CAEXObject libraryElement in caexDocument.CAEXFile)
            {
                var libraryType = libraryCatalog.GetOrCreate(libraryElement.TagName);
                var caexLibrary = libraryType.GetOrCreate(libraryElement.Name);
                var libraries = caexLibrary.Versions;
                var version = new PublicLibraryCatalog.LibraryVersion
                {
                    Version = libraryElement.Version,
                    Library = caexLibrary,
                    CAEXVersion = libraryElement.CAEXDocument.SchemaVersionString,
                    AMLEdition = ViewModels.LibraryServer.AMLLibraryServerViewModel.AMLEdition(libraryElement).AMLEditionString(),
                    Description = libraryElement.Description
                };
                libraries.Add(version);
                version.DownloadLinks.Add(url);
            }
        }


        public int ProgressValue
        {
            get => _progressValue;
            set => Set(ref _progressValue, value);
        }

        /// <summary>
        /// Assigned from outside; the copy steps write to it, so it must be set before the transfer
        /// starts.
        /// </summary>
        public LogViewer LogViewer { get; internal set; }
        private int _progressValue;

        /// <summary>
        /// Redirects all external references of a document whose location is mapped to a new location
        /// </summary>
        /// <param name="caexDocument"></param>
        /// <param name="urlMap"></param>
        /// <returns></returns>
        private bool RedirectURLsInDocument(CAEXDocument caexDocument, NameValueCollection urlMap)
        {
            // Returns whether any path changed; CopyExampleContainerAsync uses this to decide
            // whether to rewrite the container's root document.
            bool hasChanged = false;
            foreach (ExternalReferenceType externalReference in caexDocument.CAEXFile.ExternalReference)
            {
                var fileName = Path.GetFileName(externalReference.Path);
                // Skips references with no file name, and those where the name starts the path
                // (index 0) or does not occur (-1), because then no separator comes before it to
                // remove.
                if (string.IsNullOrEmpty(fileName) || externalReference.Path.IndexOf(fileName) < 1)
                {
                    continue;
                }
                var urlStub = externalReference.Path.Remove(externalReference.Path.IndexOf(fileName) - 1);
                // NameValueCollection returns null for an unknown key, which leaves the reference
                // unchanged; a key added more than once returns its values joined by commas.
                var redirectUrlStub = urlMap[urlStub];
                if (!string.IsNullOrEmpty(redirectUrlStub))
                {
                    externalReference.Path = redirectUrlStub + "/" + fileName;
                    hasChanged = true;
                }
            }

            return hasChanged;
        }

        /// <summary>
        /// Resolved at the start of StartExecute, and the copy methods read them, so those methods
        /// run only after that. readTargetServer supplies the URLs documents should reference on
        /// the target, and targetServer receives the uploads.
        /// </summary>
        private AMLLibraryServerViewModel sourceServer;
        private AMLLibraryServerViewModel readTargetServer;
        private AMLLibraryServerViewModel targetServer;



        /// <summary>
        /// Pauses the undo/redo service for the length of the transfer and shows the wait cursor;
        /// EndTransfer reverses both.
        /// </summary>
        void BeginTransfer()
        {
            _isStarted = true;
            MainViewModel.UndoRedoService.Pause(null);
            //to wait cursor
            Mouse.OverrideCursor = Cursors.Wait;
        }

        /// <summary>
        /// Called on each return after BeginTransfer. It shows either the error box or the success
        /// notes and resets _hasError so a later check starts clean.
        /// </summary>
        void EndTransfer()
        {
            MainViewModel.UndoRedoService.Resume(null);
            Mouse.OverrideCursor = null;
            if (_hasError)
            {
                MessageBox.Show($"The server transfer was not completed due to errors. Check the execution log. ", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
                _hasError = false;
            }
            else
            {
                var sb = new StringBuilder();
                var OriginalData = "Note: The original folders remain unchanged. In order to avoid unwanted library duplicates, it is recommended to remove the source file manually.";
                var RedirectionTable = "Note: Publish the redirection table for global access on https://redirections.example or forward the table to all authorized users of the file service.";
                sb.AppendLine("The server transfer has been successfully completed. ");
                sb.AppendLine(OriginalData);
                sb.AppendLine();
                sb.AppendLine(RedirectionTable);
                MessageBox.Show(sb.ToString(), "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
                _hasError = false;
            }
        }

        /// <summary>
        /// Runs the transfer in fixed phases: resolve servers, warn about exposed credentials,
        /// build the URL map, load the source library catalogue, start the copy tasks, await them
        /// and save the redirect table. After each phase that can fail, _hasError ends the run
        /// through EndTransfer.
        /// </summary>
        private async void StartExecute(object args)
        {
            // Starts each run with an empty redirection list.
            _externalRedirections = new List<ExternalRedirection>();
            //from source:read to target redirect
            var urlMap = new NameValueCollection();
            sourceServer = _source.Configuration.LibraryServerWithReadProfile(_source.ServiceName);
            readTargetServer = _target.Configuration.LibraryServerWithReadProfile(_target.ServiceName);
            targetServer = _target.Service;
            // Missing read profiles end the run before BeginTransfer, so the cursor and the
            // undo/redo state are untouched and no message is shown.
            if (sourceServer == null || readTargetServer == null) { return; }
            var targetReadServer = targetServer.Configuration.LibraryServerWithReadProfile(targetServer.ServiceName);
            if (targetReadServer == null) { return; }
            // A password-protected read profile on the target means the credentials would appear
            // in document URLs; declining closes the dialog before anything is changed.
            if (targetReadServer.IsPasswordProteced)
            {
                var result = MessageBox.Show($"The selected destination does not provide a read profile with anonymous access. The credentials, defined in the write profile, will be visible in all URLs used to reference documents from the server. If this is not desired, you need to generate a read profile for the target. Should the transfer be continued anyway?", "AMLEditor", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.No)
                {
                    CloseCommandExecute(null);
                    return;
                }
            }
            BeginTransfer();

            //redirect library URLs
            if (LibrariesSourceExist && LibrariesTargetExist)
            {
                // Each source library profile's base download URL (empty file name) is mapped to
                // the base URL of the matching target read profile, and RedirectURLsInDocument
                // looks up these keys. A source profile without a target counterpart stops the run
                // at the next check.
                foreach (var sourceData in sourceServer.LibraryServer.LibraryData)
                {
                    var sourceURL = await sourceServer.GetDownloadUriFromData(sourceData, "");
                    var targetData = readTargetServer.LibraryServer.GetData(sourceData);
                    if (targetData != null)
                    {
                        var targetURL = await readTargetServer.GetDownloadUriFromData(targetData, "");
                        urlMap.Add(sourceURL, targetURL);

                        lock (_lockView)
                        {
                            LogViewer.Write("URL: ", StringStyleEnum.label);
                            LogViewer.WriteLine($"{sourceURL} replaced with {targetURL}");
                        }
                    }
                    else
                    {
                        lock (_lockView)
                        {
                            LogViewer.Write("URL: ", StringStyleEnum.errorHeader);
                            LogViewer.WriteLine($"{sourceURL} cannot be redirected to target.", StringStyleEnum.errorText);
                            _hasError = true;
                        }
                    }
                }
            }

            if (_hasError)
            {
                EndTransfer();
                return;
            }

            // Create IProgress<int> and tie the ProgressBar to it
            var progressIndicator = new Progress<int>(ReportProgress);

            //copy library docs
            //first load library catalog
            PublicLibraryCatalog sLibraryCatalog = null;
            // The source catalogue is loaded only when both sides have catalogue profiles;
            // otherwise sLibraryCatalog stays null and no signatures are copied.
            if (LibraryCatalogSourceExist && LibraryCatalogTargetExist)
            {
                //load the source library catalog
                var resultLib = await sourceServer.LoadLibraryCatalogAsync();
                sLibraryCatalog = resultLib.Item1;
                if (resultLib.Item2 != null)
                {
                    LogViewer.WriteLine(resultLib.Item2, StringStyleEnum.errorText);
                    _hasError = true;
                }

            }
            if (_hasError)
            {
                EndTransfer();
                return;
            }

            //now we have a library catalog
            Task<int> copyLibrariesTask = null;
            Task<int> copyExamplesTask = null;
            Task<int> copyCollectionTask = null;
            Task<(bool, string)> copyKeysTask = null;
            
            // Each copy task is started before any is awaited, so their work can interleave at
            // await points. This is why the log writes in Upload and in the URL loop take
            // _lockView, and why all the tasks share urlMap and _hasError.
            if (LibrariesTargetExist && LibrariesSourceExist)
            {
                copyLibrariesTask = CopyLibraryFilesAsync(urlMap, sLibraryCatalog, progressIndicator);
            }
            if (ExamplesSourceExist && ExamplesTargetExist)
            {
                copyExamplesTask = CopyExampleFilesAsync(urlMap);
            }
            if (LibraryCollectionsSourceExist && LibraryCollectionsTargetExist)
            {
                copyCollectionTask = CopyLibraryCollectionFilesAsync(urlMap);
            }
            if (SignSourceExist && SignTargetExist)
            {
                copyKeysTask = CopySignatureKeyFileAsync();
            }

            
            // Awaiting in a fixed order builds ProgressMessage: the library count replaces the
            // text, and the other results are appended on new lines.
            if(copyLibrariesTask != null)
            {
                var successfulTransfers = await copyLibrariesTask;
                ProgressMessage = $"{successfulTransfers} Library documents have been successfully transferred";
            }
            if(copyExamplesTask != null)
            {
                var successfulTransfers = await copyExamplesTask;
                ProgressMessage += $"\n{successfulTransfers} Example documents have been successfully transferred";
            }
            if(copyCollectionTask != null)
            {
                var successfulTransfers = await copyCollectionTask;
                ProgressMessage += $"\n{successfulTransfers} Library Collection Documents transfered successful";
            }
            if(copyKeysTask != null)
            {
                var result = await copyKeysTask;
                if (result.Item1)
                {
                    ProgressMessage += $"\nSignature keyfile has been successfully transferred";
                }
                else
                {
                    ProgressMessage += $"\n{result.Item2}";
                }
            }
            
            
            

            // Any failure reported by the tasks ends the run before the redirect table is written.
            if (_hasError)
            {
                EndTransfer();
                return;
            }

            //save redirect table
            if (SaveRedirect)
            {
                // The table file is named from both service names (services Src and Dst give
                // Src_Dst.redirect.json). It is written indented into the server profile folder
                // and replaces any existing file of that name.
                if (_externalRedirections.Count > 0)
                {
                    var redirectFilename = sourceServer.ServiceName + "_" + readTargetServer.ServiceName + ".redirect.json";
                    var options = new JsonSerializerOptions() { WriteIndented = true };
                    var jsonString = JsonSerializer.Serialize(_externalRedirections, options);
                    var outputFile = Path.Combine(AMLUtils.ServerProfileFolder, redirectFilename);
                    File.WriteAllText(outputFile, jsonString);

                    ProgressMessage += $"\nRedirection table saved to {outputFile}";
                }
            }

            LogViewer.WriteLine("Transfer done", StringStyleEnum.label);
            EndTransfer();
        }

        /// <summary>
        /// Called through Progress&lt;int&gt; with percentages from CopyLibraryFilesAsync; the
        /// value is applied to ProgressBar through its dispatcher at background priority.
        /// </summary>
        private void ReportProgress(int value)
        {
            ProgressBar.Dispatcher.Invoke(() => ProgressBar.Value = value, DispatcherPriority.Background);
        }

        /// <summary>
        /// Static, so it is shared by all dialog instances.
        /// </summary>
        private static object _lockView = new object();
    }
}
