/*
 * Implements an AutomationML library service over WebDAV: it lists, reads, uploads, moves,
 * deletes, backs up, restores and archives files in folders described by server data profiles.
 * Most public operations first check ServerProfile.CanTryLogin, then build a URL with Link and use
 * the WebDavClient cached by GetClient, which is rebuilt whenever the profile's credentials
 * change. Folder listings go through FindResourcesAsync, a PROPFIND on the folder, and the helpers
 * pick files from the returned resources by suffix or by exact name. Responses feed a failed-login
 * counter on ServerProfile through CheckResponse and the reset calls after successful listings. An
 * Archive.json file in the first administration profile lists archived file names, which are
 * hidden from document listings and flagged in the library catalog.
 */
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.Resources.Catalogue;
using Aml.Engine.Resources.Files;
using Aml.Engine.Services.Interfaces;
using Aml.Engine.Services.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using WebDav;


namespace Aml.Engine.Services.LibraryService
{
    public class WebDAVClient : AMLHttpClientLibraryService
    {
        /// <summary>
        /// Cached between calls by GetClient and replaced when the requested credentials differ
        /// from those stored in ClientParams.
        /// </summary>
        private WebDavClient _client;
        /// <summary>
        /// Lets only one CheckDataConnection run at a time, so concurrent checks do not interleave
        /// their upload and delete of the same fixed probe file name.
        /// </summary>
        private readonly SemaphoreSlim testLock = new SemaphoreSlim(1, 1);

        #region Registration

        /// <summary>
        /// Creates an instance, registers it with ServiceLocator under IAMLLibraryService and
        /// returns it so the caller can attach a server profile through RegisterServerProfileAsync.
        /// </summary>
        public static WebDAVClient Register()
        {
            var result = new WebDAVClient();
            ServiceLocator.Register<IAMLLibraryService>(result);
            return result;
        }

        /// <summary>
        /// Removes whatever service is registered under IAMLLibraryService, whichever class it is.
        /// </summary>
        public static void UnRegister()
        {
            ServiceLocator.UnRegister<IAMLLibraryService>();
        }

        #endregion Registration

        #region Request

        /// <summary>
        /// Updates the failed-login counter from a response: a 401 counts one failed login, any
        /// other status resets the counter, and a null response, as FindResourcesAsync returns
        /// after an exception, changes nothing.
        /// </summary>
        private void CheckResponse(WebDavResponse response)
        {
            if (response == null)
                return;
            if (response.StatusCode == 401)
            {
                ServerProfile.LoginFailed();
                return;
            }
            ServerProfile.ResetFailedLogins();
        }

        #endregion Request

        #region Check Functions


        /// <summary>
        /// Reads the folder with PROPFIND; with read_write access it also writes a 50 byte probe
        /// file to prove write access. The tuple's first item is true on success.
        /// </summary>
        public override async Task<(bool, string)> CheckDataConnection(AMLLibraryServerDataProfile data)
        {
            try
            {
                // Taken before the login check, so concurrent checks run one after the other.
                await testLock.WaitAsync();
                if (!ServerProfile.CanTryLogin)
                    return (false, "The maximum number of unauthorized logins has been reached.Check your login information.");
                var client = GetClient(data);
                var uri = Link(data);
                var response = await client.Propfind(uri).ConfigureAwait(false);
                // With read-write rights a successful PROPFIND is not enough; the result returned
                // is that of the probe upload through PutStreamAsync.
                if (ServerProfile.AccessRights == AccessRightsEnum.read_write && response.IsSuccessful)
                {
                    var writeTestStream = new MemoryStream(new byte[100], 0, 50) { Position = 0 };
                    var result = await PutStreamAsync(data, "TestX174rtehsdbiix7ztr.tmp", writeTestStream, true).ConfigureAwait(false);
                    // Runs when the probe upload succeeded and removes the probe file again.
                    if (result.Item1)
                    {
                        uri = Link(data, "TestX174rtehsdbiix7ztr.tmp");
                        await client.Delete(uri).ConfigureAwait(false);
                    }
                    // Resets the counter whatever the probe returned, because the PROPFIND already
                    // succeeded with these credentials.
                    ServerProfile.ResetFailedLogins();
                    return result;
                }
                // Read-only rights or a failed PROPFIND end here, and a 401 counts one failed
                // login.
                CheckResponse(response);
                return (response.IsSuccessful, response.Description);
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
            finally
            {
                testLock.Release();
            }
        }

        #endregion Check Functions

        #region Delete

        public override async Task<(bool, string)> DeleteAsync(AMLLibraryServerDataProfile data, string fileName, bool backup)
        {
            if (!ServerProfile.CanTryLogin)
                return (false, "The maximum number of unauthorized logins has been reached.Check your login information.");
            var client = GetClient(data);
            var uri = Link(data, fileName);
            if (uri == null)
                return (false, "No URL for " + data.Folder + "/" + fileName);
            Uri backupUri = null;
            // A file deleted from the backup folder is never backed up again.
            if (data.ContentType == AMLFileContentType.Backup)
                backup = false;
            // Backup needs a backup profile on the server; without one the file is deleted even
            // when backup was requested.
            if (backup && ServerProfile.BackupData != null)
            {
                backupUri = Link(ServerProfile.BackupData, AMLLibraryServerDataProfile.BackupFileName(fileName, data.ContentType));
            }
            try
            {
                // PROPFIND first confirms the file exists; a missing file or refused login ends
                // with the response description instead of a DELETE or MOVE.
                var response = await client.Propfind(uri).ConfigureAwait(false);
                if (response.IsSuccessful)
                {
                    ServerProfile.ResetFailedLogins();
                    var firstRes = response.Resources.FirstOrDefault();
                    if (backup && backupUri != null)
                    {
                        // Moving instead of deleting keeps the file under its backup name,
                        // overwriting an older backup with the same name.
                        var move = await client.Move(uri, backupUri, new MoveParameters { Overwrite = true }).ConfigureAwait(false);
                        return (move.IsSuccessful, move.Description);
                    }
                    else
                    {
                        var del = await client.Delete(uri).ConfigureAwait(false);
                        return (del.IsSuccessful, del.Description);
                    }
                }
                else
                    CheckResponse(response);
                return (false, response.Description);
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
        }
        #endregion Delete

        #region Get Files

        public override string FileUri(AMLLibraryServerDataProfile data, string fileName)
        {
            var uri = Link(data, fileName);
            // Returns an empty string when Link cannot build an absolute URI; otherwise the URL is
            // built from the path part only, together with the profile's credentials.
            return (uri != null) ? AMLWebDavFileModel.DocumentUrl(ServerProfile, uri.AbsolutePath, ServerProfile.Credentials(data)) : "";
        }

        /// <summary>
        /// Lists the .aml and .amlx files in the profile's folder without archived ones; on failure
        /// the list is empty and ResponseMessage holds the reason.
        /// </summary>
        public override async Task<List<AMLFileMetaModel>> GetDocumentsAsync(AMLLibraryServerDataProfile data)
        {
            if (!ServerProfile.CanTryLogin)
            {
                ResponseMessage = "The maximum number of unauthorized logins has been reached.Check your login information.";
                return new List<AMLFileMetaModel>();
            }
            return await FindAMLFileRessourcesAsync(data).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads Archive.json from the first administration profile: null when no administration
        /// profile exists, an empty archive when the file is missing or loads as null.
        /// </summary>
        private async Task<DocumentArchive> GetArchiveAsync()
        {
            var archiveData = ServerProfile.AdministrationData.FirstOrDefault();
            if (archiveData == null)
                return null;
            var archive = new DocumentArchive();
            using (var archiveStream = await GetStreamAsync(archiveData, "Archive.json"))
            {
                if (archiveStream != null)
                {
                    archive = DocumentArchive.LoadFromStream(archiveStream) ?? new DocumentArchive();
                }
            }
            return archive;
        }

        /// <summary>
        /// Adds a file name to Archive.json and writes the file back. Returns false when the login
        /// gate is closed, no administration profile exists, the name is already listed or the
        /// upload fails; the list lookup uses string equality, so it is case-sensitive.
        /// </summary>
        public async Task<bool> ArchiveFile(string fileName)
        {
            if (!ServerProfile.CanTryLogin)
            {
                ResponseMessage = "The maximum number of unauthorized logins has been reached.Check your login information.";
                return false;
            }
            var archiveData = ServerProfile.AdministrationData.FirstOrDefault();
            if (archiveData == null)
                return false;
            var archive = await GetArchiveAsync();
            if(archive == null)
                return false;
            if (archive.ArchivedDocuments.Contains(fileName))   // already archived                
                return false;
            archive.ArchivedDocuments.Add(fileName);
            var archiveStream = archive.SerializeToStream();
            try
            {
                // Rewinds the serialized stream so the upload sends the whole archive.
                archiveStream.Position = 0;
                var result = await PutStreamAsync(archiveData, "Archive.json", archiveStream, true);
                return result.Item1;
            }
            finally
            {
                archiveStream?.Dispose();
            }
        }

        /// <summary>
        /// Finds a file by suffix on the resource URI and downloads it; the first resource whose
        /// URI ends with the name wins, so 'a.json' also matches 'data.json'.
        /// </summary>
        public override async Task<Stream> GetStreamAsync(AMLLibraryServerDataProfile data, string filename)
        {
            if (!ServerProfile.CanTryLogin)
            {
                ResponseMessage = "The maximum number of unauthorized logins has been reached.Check your login information.";
                return null;
            }
            var response = await FindResourcesAsync(data).ConfigureAwait(false);
            if (response != null && response.IsSuccessful)
            {
                ServerProfile.ResetFailedLogins();
                // Without a name, Catalog profiles use the catalog file name, Key profiles the
                // '.key.json' suffix, and every other type the literal name in the default branch.
                if (String.IsNullOrEmpty(filename))
                    switch (data.ContentType)
                    {
                        case AMLFileContentType.Catalog:
                            filename = PublicLibraryCatalog.FileName;
                            break;
                        case AMLFileContentType.Key:
                            filename = ".key.json";
                            break;
                        default:
                            filename = "xxxx";
                            break;
                    }
                foreach (var resource in response.Resources)
                {
                    if (resource.Uri.EndsWith(filename))
                    {
                        return await ResourceStreamFromURLAsync(AMLWebDavFileModel.DocumentUrl(ServerProfile, resource.Uri, ServerProfile.Credentials(data))).ConfigureAwait(false);
                    }
                }
            }
            // Reached after a failed listing and when no resource matched; after a successful
            // listing this only resets the counter again.
            CheckResponse(response);
            return null;
        }

        /// <summary>
        /// Loads only Document, DecentralDocument and Interface files: .aml becomes a CAEXDocument,
        /// .amlx an AutomationMLContainer named after the last URL segment, and any other content
        /// or file type gives null.
        /// </summary>
        public override async Task<IAMLFile> LoadAMLFileAsync(AMLFileMetaModel fileModel)
        {
            if (!ServerProfile.CanTryLogin)
            {
                ResponseMessage = "The maximum number of unauthorized logins has been reached.Check your login information.";
                return null;
            }
            switch (fileModel.ContentType)
            {
                case AMLFileContentType.Document:
                case AMLFileContentType.DecentralDocument:
                case AMLFileContentType.Interface:
                    if (fileModel.FileType == AMLFileType.aml)
                        return await ProcessResourceStreamFromURLAsync(fileModel.URL, x => CAEXDocument.LoadFromStream(x, false));
                    else if (fileModel.FileType == AMLFileType.amlx)
                        return await ProcessResourceStreamFromURLAsync(fileModel.URL, x => new AutomationMLContainer(x) { ContainerFilename = Path.GetFileName(fileModel.URL) });
                    break;
            }
            return null;
        }

        public override async Task<IClassRepository> LoadClassRepositoryAsync(AMLLibraryServerDataProfile data, ClassRepositoryEnum repositoryType)
        {
            if (!ServerProfile.CanTryLogin)
            {
                ResponseMessage = "The maximum number of unauthorized logins has been reached.Check your login information.";
                return null;
            }
            // The file name comes from the repository type; only a non-folder .json resource with
            // exactly that name is accepted.
            var result = await FindJsonFileRessourcesAsync(data, repositoryType.ClassRepositoryFileName()).ConfigureAwait(false);
            if (result == null)
                return null;
            ClassRepository repo = null;
            return await ProcessResourceStreamFromURLAsync(result.URL,
                x =>
                {
                    // A null stream leaves repo null, so the method then returns null.
                    if (x != null)
                        repo = ClassRepository.LoadFromStream(x, repositoryType);
                    return repo;
                });
        }

        public override async Task<PublicLibraryCatalog> LoadLibraryCatalogAsync(AMLLibraryServerDataProfile data)
        {
            if (!ServerProfile.CanTryLogin)
            {
                ResponseMessage = "The maximum number of unauthorized logins has been reached.Check your login information.";
                return null;
            }
            // Uses the default name for the profile's content type, which is the catalog file name
            // for Catalog profiles.
            var result = await FindJsonFileRessourcesAsync(data).ConfigureAwait(false);
            if (result == null)
                return null;
            var publicLibraryCatalog = await ProcessResourceStreamFromURLAsync(result.URL,
                x =>
                {
                    PublicLibraryCatalog categorization = null;
                    if (x != null)
                        categorization = JsonSerializer.Deserialize<PublicLibraryCatalog>(x);
                    return categorization;
                });
            // Archived versions are only flagged, not removed from the catalog.
            if (publicLibraryCatalog != null)
                await ExcludeArchivedFiles(publicLibraryCatalog);
            return publicLibraryCatalog;
        }

        private async Task ExcludeArchivedFiles(PublicLibraryCatalog publicLibraryCatalog)
        {
            var archive = await GetArchiveAsync();
            // Nothing to flag, and existing IsArchived values stay as they are.
            if (archive == null || archive.ArchivedDocuments.Count == 0)
                return;
            foreach(var libType in publicLibraryCatalog.LibraryTypes)
                foreach(var lib in libType.Libraries)
                    foreach(var libVersion in lib.Versions)
                    {
                        // A version is archived when any download link ends in a listed file name,
                        // so a link '.../v1/pump.amlx' matches the entry 'pump.amlx'; the
                        // assignment also sets false when none match.
                        libVersion.IsArchived = libVersion.AllDownloadLinks.Any(
                            e => archive.ArchivedDocuments.Contains(Path.GetFileName(e.Item1)));                       
                    }
        }

        public override async Task<(bool, string)> PutStreamAsync(AMLLibraryServerDataProfile data, string fileName, Stream fileStream, bool exchange = false)
        {
            if (!ServerProfile.CanTryLogin)
                return (false, "The maximum number of unauthorized logins has been reached.Check your login information.");
            var client = GetClient(data);
            var uri = Link(data, fileName);
            if (uri == null)
                return (false, "Invalid Link");
            try
            {
                // For Key profiles, uploading a '.key.json' file first deletes every '.key.json'
                // already in the folder, and the first failed delete aborts the upload with its
                // description.
                if (data.ContentType == AMLFileContentType.Key)
                {
                    if (fileName?.EndsWith(".key.json") == true)
                    {
                        //We delete previous license key. There's only one at a time.
                        var response = await FindResourcesAsync(data).ConfigureAwait(false);
                        if (response != null && response.IsSuccessful)
                        {
                            foreach (var resource in response.Resources)
                            {
                                if (resource.Uri.EndsWith(".key.json"))
                                {
                                    var torkenUri = Link(data, Path.GetFileName(resource.Uri));
                                    var deleteResult = await client.Delete(torkenUri).ConfigureAwait(false);
                                    if (!deleteResult.IsSuccessful)
                                        return (deleteResult.IsSuccessful, deleteResult.Description);
                                }
                            }
                        }
                    }
                }
                // The PROPFIND on the target decides between replacing an existing file and
                // creating a new one.
                var r = await client.Propfind(uri).ConfigureAwait(false);
                if (r.IsSuccessful)
                {
                    var firstRes = r.Resources.FirstOrDefault();
                    // An existing file is replaced in two steps, upload to the target name plus
                    // '.bat' and then MOVE over the target with overwrite, so the old file stays
                    // in place when the upload fails.
                    var sourceUri = new Uri(uri.AbsoluteUri + ".bat");
                    var r1 = await client.PutFile(sourceUri, fileStream).ConfigureAwait(false);
                    if (!r1.IsSuccessful)
                        return (r1.IsSuccessful, r1.Description);
                    var r2 = await client.Move(sourceUri, uri, new MoveParameters { Overwrite = true }).ConfigureAwait(false);
                    return (r2.IsSuccessful, r2.Description);
                }
                else
                {
                    // No file found at the target, or the PROPFIND failed for another reason, so
                    // the stream is PUT straight to the target.
                    var r3 = await client.PutFile(uri, fileStream).ConfigureAwait(false);
                    return (r3.IsSuccessful, r3.Description);
                }
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
        }

        /// <summary>
        /// Accepts only plain HTTP profiles and returns false for any other protocol without
        /// calling SetServerAsync.
        /// </summary>
        public override async Task<bool> RegisterServerProfileAsync(AMLLibraryServerProfile server)
        {
            var ok = (server.NetworkProtocol == NetworkProtocolEnum.HTTP);
            if (ok)
                ok = await SetServerAsync(server).ConfigureAwait(false);
            return ok;
        }

        /// <summary>
        /// Moves a backup file back to its place. When data is itself the backup profile, fileName
        /// is the backup name and RestorationData resolves the target profile and name; otherwise
        /// the backup name is derived from fileName and the content type.
        /// </summary>
        public override async Task<(bool, string)> RestoreAsync(AMLLibraryServerDataProfile data, string fileName)
        {
            if (ServerProfile?.BackupData == null)
                return (false, "No backup profile defined");
            var backupData = ServerProfile?.BackupData;
            if (backupData == null)
                return (false, "No backup profile defined");
            string backupFileName;
            if (data.ContentType == AMLFileContentType.Backup && ServerProfile != null)
            {
                backupData = data;
                backupFileName = fileName;
                data = ServerProfile.RestorationData(fileName, out var resolvedFilename);
                fileName = resolvedFilename;
            }
            else
                backupFileName = AMLLibraryServerDataProfile.BackupFileName(fileName, data.ContentType);
            // The backup is looked up through the normal listing, so names listed in Archive.json
            // are filtered out and the match uses the file-name part of each listed URL.
            var backupDocs = await GetDocumentsAsync(backupData).ConfigureAwait(false);
            var backupFile = backupDocs.FirstOrDefault(d => System.IO.Path.GetFileName(d.URL) == backupFileName);
            if (backupFile == null)
                return (false, "No backup file found");
            // Stops a backup from being restored into a folder of another content type.
            if (backupFile.ContentType != data.ContentType)
                return (false, "The content type of the backup file does not match the specified target profile.");
            var uri = Link(data, fileName);
            if (uri == null)
                return (false, "Invalid target URL");
            try
            {
                // MOVE with overwrite replaces the target file and removes the backup copy.
                var move = await GetClient(data).Move(new Uri(backupFile.URL), uri,
                                                                  new MoveParameters { Overwrite = true }).ConfigureAwait(false);
                return (!move.IsSuccessful) ? (move.IsSuccessful, move.Description) : (true, "");
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
        }

        /// <summary>
        /// Requires a CAEX file name, saves the document to a stream, uploads it under that name
        /// with replace passed on as exchange, and disposes the stream afterwards.
        /// </summary>
        public override async Task<(bool, string)> UploadAMLDocumentAsync(AMLLibraryServerDataProfile data, CAEXDocument amlDocument, bool replace)
        {
            if (string.IsNullOrEmpty(amlDocument.CAEXFile.FileName))
                return (false, "CAEX Filename is undefined");
            var fileStream = await amlDocument.SaveToStreamAsync(true);
            try
            {
                return await PutStreamAsync(data, amlDocument.CAEXFile.FileName, fileStream, replace).ConfigureAwait(false);
            }
            finally
            {
                fileStream?.Dispose();
            }
        }

        #endregion Get Files

        #region Private Tools
        private WebDavClient CreateClient(AMLLibraryServerDataProfile data)
        {
            // Keeps the parameters so GetClient can later compare the credentials this client was
            // built with.
            ClientParams = new WebDavClientParams { Credentials = ServerProfile.Credentials(data) };
            return new WebDavClient(ClientParams);
        }

        private WebDavClientParams ClientParams { get; set; }

        private WebDavClient GetClient(AMLLibraryServerDataProfile data)
        {
            if (_client == null)
            {
                _client = CreateClient(data);
            }
            else
            {
                var serverCredentials = ServerProfile.Credentials(data);
                var clientCredentials = (NetworkCredential)(ClientParams.Credentials);
                // The client is reused only when user name and password both match; any change
                // builds a new client, so one instance can serve data profiles with different
                // credentials in turn.
                if (serverCredentials.UserName == clientCredentials.UserName && serverCredentials.Password == clientCredentials.Password)
                    return _client;
                else
                    _client = CreateClient(data);
            }           
            return _client;
        }

        private async Task<List<AMLFileMetaModel>> FindAMLFileRessourcesAsync(AMLLibraryServerDataProfile data)
        {
            var archive = await GetArchiveAsync();
            var archivedFiles = archive?.ArchivedDocuments ?? new List<string>();
            var documents = new List<AMLFileMetaModel>();
            if (data == null)
                return documents;
            ResponseMessage = string.Empty;
            var response = await FindResourcesAsync(data).ConfigureAwait(false);
            if (response != null && response.IsSuccessful)
            {
                foreach (var resource in response.Resources)
                {
                    // Folders are skipped; only URIs ending in .aml or .amlx become file models,
                    // typed by data.ContentTypeFromFile.
                    if (resource.IsCollection)
                        continue;
                    if (resource.Uri.EndsWith(".aml") == true || resource.Uri.EndsWith(".amlx") == true)
                    {
                        AMLWebDavFileModel amlFile = new AMLWebDavFileModel(resource.Uri, ServerProfile, ServerProfile.Credentials(data), data.ContentTypeFromFile(resource.Uri));
                        // Archive entries are compared with the file name before any backup prefix
                        // is cut off.
                        if (!archivedFiles.Contains(amlFile.FileName))
                        {
                            documents.Add(amlFile);
                            // The model is already in the list, so shortening its name here still
                            // changes the returned entry.
                            if (data.ContentType == AMLFileContentType.Backup)
                            {
                                amlFile.SetFileName(amlFile.FileName.Substring(3, amlFile.FileName.Length - 3));  // Remove Prefix nnn_
                            }
                        }
                    }
                }
                ServerProfile.ResetFailedLogins();
            }
            else if (response != null)
            {
                CheckResponse(response);
                ResponseMessage = ServerProfile.ServerName + ": " + response.Description;
            }

            // After a null response, ResponseMessage keeps what FindResourcesAsync set and the
            // list is empty.
            return documents;
        }

        /// <summary>
        /// Returns the first non-folder resource whose file name equals fileName exactly and ends
        /// in .json; with an empty fileName only Catalog profiles get a default name.
        /// </summary>
        private async Task<AMLFileMetaModel> FindJsonFileRessourcesAsync(AMLLibraryServerDataProfile data, string fileName = "")
        {
            ResponseMessage = string.Empty;
            if (data == null)
                return null;
            if (String.IsNullOrEmpty(fileName))
                switch (data.ContentType)
                {
                    case AMLFileContentType.Catalog:
                        fileName = PublicLibraryCatalog.FileName;
                        break;
                    case AMLFileContentType.Policy:
                    case AMLFileContentType.Key:
                        break;
                }
            var response = await FindResourcesAsync(data).ConfigureAwait(false);
            if (response != null && response.IsSuccessful)
            {
                ServerProfile.ResetFailedLogins();
                foreach (var resource in response.Resources)
                {
                    if (!resource.IsCollection && resource.Uri.EndsWith(".json") && Path.GetFileName(resource.Uri) == fileName)
                        return new AMLWebDavFileModel(resource.Uri, ServerProfile, ServerProfile.Credentials(data), data.ContentType);
                }
                return null;
            }
            CheckResponse(response);
            ResponseMessage = response?.Description;
            return null;
        }

        /// <summary>
        /// Returns null when the URL cannot be built or the request throws; ResponseMessage then
        /// holds the reason for the exception case. A refused login is counted by the callers,
        /// once for the response.
        /// </summary>
        private async Task<PropfindResponse> FindResourcesAsync(AMLLibraryServerDataProfile data)
        {
            var client = GetClient(data);
            ResponseMessage = string.Empty;
            var uri = Link(data);
            // When Link returns null, the method returns null and ResponseMessage stays empty.
            if (uri != null)
            {
                try
                {
                    var response = await client.Propfind(uri).ConfigureAwait(false);
                    if (!response.IsSuccessful)
                        ResponseMessage = ServerProfile.ServerName + ": " + response.Description;
                    else
                        ServerProfile.ResetFailedLogins();
                    return response;
                }
                catch (Exception e)
                {
                    ResponseMessage = e.Message;
                    return null;
                }
            }
            else
                return null;
        }

        private Uri Link(AMLLibraryServerDataProfile data, string filename = "")
        {
            var url = ServerProfile.ServerURL.TrimEnd('/');
            if (ServerProfile.PortNumber > 0)
                url += ":" + ServerProfile.PortNumber.ToString();
            if (!string.IsNullOrEmpty(ServerProfile.BaseAddress))
                url += "/" + ServerProfile.GetResolvedBaseAddress(data).Trim('/');
            if (!string.IsNullOrEmpty(data.Folder))
                url += "/" + data.Folder.Trim('/');
            if (!string.IsNullOrEmpty(filename))
                url += "/" + filename.Trim('/');
            return (Uri.TryCreate(url, UriKind.Absolute, out var uri)) ? uri : null;
        }
        #endregion Private Tools
    }
}
