/*
 * Serves AutomationML library content from a folder tree, for example a CIFS share, through the
 * library service interface. RegisterServerProfileAsync stores the server profile that every other
 * call depends on. Link builds each target URI from the profile's server URL, base address, data
 * folder and file name. Until a profile is set, Link yields null and most operations return a
 * failure tuple or null instead of touching the disk. Reads, writes, deletes, backups and restores
 * then map those URIs to local paths and use plain file-system calls.
 */
namespace Aml.Engine.Services.LibraryService;

using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using System;
using global::Aml.Engine.Resources;
using global::Aml.Engine.Services.Model;
using global::Aml.Engine.Services.Interfaces;
using global::Aml.Engine.Resources.Catalogue;
using global::Aml.Engine.CAEX;
using global::Aml.Engine.Services;
using global::Aml.Engine.Resources.Files;
using global::Aml.Engine.AmlObjects;

/// <summary>
/// implements the <see cref="IAMLLibraryService" /> interface.
/// </summary>
public class FileClient : IAMLLibraryService
{
    [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
    private static extern bool PathIsNetworkPath(string pszPath);

    public AMLLibraryServerProfile ServerProfile { get; set; }

    public string ResponseMessage { get; private set; } = string.Empty;

    /// <summary>
    /// Creates a client and registers it in the ServiceLocator as the IAMLLibraryService, so that
    /// other code resolves this instance. UnRegister removes that registration again.
    /// </summary>
    public static FileClient Register()
    {
        var client = new FileClient();
        ServiceLocator.Register<IAMLLibraryService>(client);
        return client;
    }

    public static void UnRegister()
    {
        ServiceLocator.UnRegister<IAMLLibraryService>();
    }

    /// <summary>
    /// Checks that the data folder exists and, when the profile grants write access, also checks
    /// that it is writable by storing a short temporary file and deleting it again. With any other
    /// access right, an existing folder alone counts as success.
    /// </summary>
    public async Task<(bool success, string message)> CheckDataConnection(AMLLibraryServerDataProfile data)
    {
        var uri = Link(data, "");
        if (uri == null) return (false, "No uri defined");

        try
        {
            var folderFound = Directory.Exists(uri.LocalPath);
            if (!folderFound) return (Success: false, Message: "not found");
            if (!(ServerProfile?.AccessRights == AccessRightsEnum.Write && folderFound)) return (Success: folderFound, Message: folderFound.ToString());
            var memoryStream = new MemoryStream(new Byte[100], 0, 50) { Position = 0 };
            // The buffer is 100 bytes but the stream exposes only 50 of them, so the test file is
            // 50 zero bytes.
            var putResult = await PutStreamAsync(data, "TestX174rtehsdbiix7ztr.tmp", memoryStream, exchange: true);
            if (putResult.success) // cleanup
            {
                uri = Link(data, "TestX174rtehsdbiix7ztr.tmp");
                if (uri != null)
                    File.Delete(uri.LocalPath);
            }

            return putResult;

        }
        catch (Exception e)
        {
            return (false, e.Message);
        }
    }

    /// <summary>
    /// Deletes a file, or moves it to the backup location when a backup is requested and the
    /// profile defines BackupData. Without BackupData, the file is deleted outright even if backup
    /// is true.
    /// </summary>
    public async Task<(bool success, string message)> DeleteAsync(AMLLibraryServerDataProfile data, string fileName, bool backup)
    {
        var uri = Link(data, fileName);
        if (uri == null)
            return (false, "Invalid Link");

        Uri backupUri = null;

        // Files in a version archive are never moved to backup.
        if (data.ContentType == AMLFileContentType.VersionArchive)
        {
            backup = false;
        }
        if (backup)
        {
            if (ServerProfile?.BackupData != null)
                backupUri = Link(ServerProfile.BackupData, AMLLibraryServerDataProfile.BackupFileName(fileName, data.ContentType));
        }

        try
        {
            if (backup && backupUri != null)
            {
                // Overwrites any earlier backup that has the same backup file name.
                await Task.Run(() => { File.Move(uri.LocalPath, backupUri.LocalPath, true); }).ConfigureAwait(false);
            }
            else
            {
                await Task.Run(() => { File.Delete(uri.LocalPath); }).ConfigureAwait(false);
            }

            return (true, "");
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }

    /// <summary>
    /// Returns an empty string when no URI can be built, for instance before a server profile is
    /// registered.
    /// </summary>
    public string FileUri(AMLLibraryServerDataProfile data, string fileName)
    {
        var link = Link(data, fileName);
        return link?.ToString() ?? "";
    }

    public async Task<List<AMLFileMetaModel>> GetDocumentsAsync(AMLLibraryServerDataProfile data)
    {
        return await FindAMLFileRessourcesAsync(data);
    }

    /// <summary>
    /// A string that is not a file URI is passed unchanged to File.OpenRead as a path. A relative
    /// string makes the Uri constructor throw before that point.
    /// </summary>
    public async Task<Stream> GetStreamAsync(string url)
    {
        var fileName = url;
        var uri = new Uri(url);
        if (uri.IsFile)
            fileName = uri.LocalPath;

        return await AsyncExt.ToTask(() => File.OpenRead(fileName));
    }

    /// <summary>
    /// Returns null when nothing matches. When the name is empty or the file is absent but the
    /// folder is a version catalog, the first *.key.json file in the folder is opened instead. The
    /// caller must dispose the stream it receives.
    /// </summary>
    public Task<Stream> GetStreamAsync(AMLLibraryServerDataProfile data, string filename)
    {
        var uri = Link(data, filename);
        if (uri == null) return Task.FromResult<Stream?>(null);
        if (!string.IsNullOrEmpty(filename) && File.Exists(uri.LocalPath))
            return Task.FromResult<Stream?>(new FileStream(uri.LocalPath, FileMode.Open, FileAccess.Read));

        if (Directory.Exists(uri.LocalPath))
        {
            if (data.ContentType == AMLFileContentType.VersionCatalog)
            {
                var fileName = Directory.EnumerateFiles(uri.LocalPath, "*.key.json").FirstOrDefault();
                if (fileName != null)
                    return Task.FromResult<Stream?>(new FileStream(fileName, FileMode.Open, FileAccess.Read));
            }
        }

        return Task.FromResult<Stream?>(null);
    }

    /// <summary>
    /// Only default libraries, public libraries and projects are loaded. Any other content type or
    /// file type returns null.
    /// </summary>
    public async Task<IAMLFile?> LoadAMLFileAsync(AMLFileMetaModel fileModel)
    {
        switch (fileModel.ContentType)
        {
            case AMLFileContentType.DefaultLibrary:
            case AMLFileContentType.PublicLibrary:
            case AMLFileContentType.Project:
                {
                    using var stream = new FileStream(fileModel.FilePath, FileMode.Open, FileAccess.Read);
                    if (fileModel.FileType == AMLFileType.Aml)
                    {
                        return await CAEXDocument.LoadFromStreamAsync(stream);
                    }
                    if (fileModel.FileType == AMLFileType.Amlx)
                    {
                        return new AutomationMLContainer(stream) { ContainerFilename = Path.GetFileName(fileModel.URL) };
                    }
                }
                break;
        }
        return null;
    }

    /// <summary>
    /// Reads the JSON file named for the repository type from the data folder. Returns null when
    /// that file does not exist.
    /// </summary>
    public async Task<IClassRepository?> LoadClassRepositoryAsync(AMLLibraryServerDataProfile data,
        ClassRepositoryEnum repositoryType)
    {
        var fileModel = await FindJsonFileRessourcesAsync(data, repositoryType.ClassRepositoryFileName());
        if (fileModel == null) return null;
        ClassRepository? repository = null;
        using (var stream = new FileStream(fileModel.FilePath, FileMode.Open, FileAccess.Read))
        {
            if (stream != null)
            {
                repository = ClassRepository.LoadFromStream(stream, repositoryType);
            }
        }

        return repository;

    }

    /// <summary>
    /// With no file name given, only public library profiles resolve to a catalog file. Every other
    /// content type therefore yields null.
    /// </summary>
    public async Task<PublicLibraryCatalog?> LoadLibraryCatalogAsync(AMLLibraryServerDataProfile data)
    {
        var fileModel = await FindJsonFileRessourcesAsync(data);
        if (fileModel == null) return null;

        PublicLibraryCatalog? catalog = null;

        using (var stream = new FileStream(fileModel.FilePath, FileMode.Open, FileAccess.Read))
        {
            if (stream != null)
            {
                catalog =
                    JsonSerializer.Deserialize<PublicLibraryCatalog>(stream)
                    ;

            }
        }

        return catalog;
    }

    /// <summary>
    /// Overwrites any existing file at the target. The source stream is rewound first, so it must
    /// be seekable, and its whole content is written whatever its current position.
    /// </summary>
    public async Task<(bool success, string message)> PutStreamAsync(AMLLibraryServerDataProfile data, string? fileName, System.IO.Stream stream,bool exchange=false)
    {
        var uri = Link(data, fileName);
        if (uri == null || string.IsNullOrEmpty(uri.LocalPath)) return (false, "Invalid Link");

        try
        {
            if (data.ContentType == AMLFileContentType.VersionCatalog)
            {
                // Deletes any existing key file in the target folder before writing a new one.
                // This keeps at most one key file per catalog folder, which is the file
                // GetStreamAsync picks.
                if (fileName?.EndsWith(".key.json") ?? false)
                {
                    var localPath = Path.GetDirectoryName(uri.LocalPath);
                    if (!string.IsNullOrEmpty(localPath))
                    {
                        var keyFileName = Directory.EnumerateFiles(localPath, "*.key.json").FirstOrDefault();
                        if (keyFileName != null)
                        {
                            File.Delete(keyFileName);
                        }
                    }
                }
            }

            using var fileStream = File.Create(uri.LocalPath);
            stream.Seek(0, SeekOrigin.Begin);
            await stream.CopyToAsync(fileStream);

            return (true, "");
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }

    /// <summary>
    /// Only CIFS profiles are accepted. The profile is stored before it is validated, so it stays
    /// in effect even when this returns false.
    /// </summary>
    public async Task<bool> RegisterServerProfileAsync(AMLLibraryServerProfile server)
    {
        if (server.NetworkProtocol == NetworkProtocolEnum.Cifs)
        {
            ServerProfile = server;
            if (Uri.TryCreate(server.ServerURL, UriKind.Absolute, out var uri))
            {
                // For a UNC path the host is pinged by server name instead of probing the folder,
                // which could block for a long time on an unreachable share.
                if (uri.IsUnc)
                    return await PingHost(server.ServerName).ConfigureAwait(false);
                return Directory.Exists(uri.LocalPath);
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// Waits up to 3000 ms for a reply. Any exception, such as an unknown host name, counts as not
    /// reachable.
    /// </summary>
    private static async Task<bool> PingHost(string nameOrAddress)
    {
        bool pingable = false;
        Ping? pinger = null;

        try
        {
            pinger = new Ping();
            var reply = await pinger.SendPingAsync(nameOrAddress, 3000).ConfigureAwait(false);
            pingable = reply.Status == IPStatus.Success;
        }
        catch
        {
            return false;
        }
        finally
        {
            pinger?.Dispose();
        }

        return pingable;
    }

    public async Task<(bool success, string message)> RestoreAsync(AMLLibraryServerDataProfile data, string fileName)
    {
        var data2 = ServerProfile?.BackupData;
        if (data2 == null)
            return (false, "No backup profile defined");

        string backupFileName;

        // A version archive is itself the backup source. RestorationData supplies the live profile
        // and file name to restore into.
        if (data.ContentType == AMLFileContentType.VersionArchive && ServerProfile != null)
        {
            // override parameters
            data2 = data;

            backupFileName = fileName;
            data = ServerProfile.RestorationData(fileName, out var restoreFileName);
            fileName = restoreFileName;
        }
        else
        {
            backupFileName = AMLLibraryServerDataProfile.BackupFileName(fileName, data.ContentType);
        }

        // Only .aml and .amlx files are listed, so other backups are never found. Matching uses
        // the name in the URL, which is not shortened by the version-archive prefix stripping.
        var docs = await GetDocumentsAsync(data2);
        var backupFile = docs.FirstOrDefault(d => Path.GetFileName(d.URL) == backupFileName);
        if (backupFile == null)
            return (false, "No backup file found");

        if (backupFile.ContentType != data.ContentType)
            return (false, "The content type of the backup file does not match the specified target profile.");

        var target = Link(data, fileName);
        if (target == null) return (false, "Invalid target URL");

        // Moving the backup overwrites the target and removes the backup copy.
        await Task.Run(() => { File.Move(new Uri(backupFile.URL!).LocalPath, target.LocalPath, true); }).ConfigureAwait(false);

        return (true, "");
    }

    /// <summary>
    /// The document must carry a file name, which becomes the target file name. The replace flag is
    /// forwarded as the exchange argument of PutStreamAsync.
    /// </summary>
    public async Task<(bool success, string message)> UploadAMLDocumentAsync(AMLLibraryServerDataProfile data,
        CAEXDocument amlDocument, bool replace)
    {
        if (string.IsNullOrEmpty(amlDocument.CAEXFile.FileName))
            return (false, "CAEX Filename is undefined");

        var fileStream = await amlDocument.SaveToStreamAsync(true);

        try
        {
            return await PutStreamAsync(data, amlDocument.CAEXFile.FileName, fileStream, replace);
        }
        finally
        {
            // The serialized stream is disposed whether or not the upload succeeds.
            fileStream?.Dispose();
        }
    }

    /// <summary>
    /// Runs synchronously and returns a completed task. ResponseMessage is cleared on each call and
    /// holds the reason when an empty list comes back because of a missing profile or folder.
    /// </summary>
    private Task<List<AMLFileMetaModel>> FindAMLFileRessourcesAsync(AMLLibraryServerDataProfile data)
    {
        ResponseMessage = string.Empty;
        var result = new List<AMLFileMetaModel>();
        if (data == null)
        {
            ResponseMessage = "data profile is null";
            return Task.FromResult(result);
        }
        var datauri = Link(data, "");
        if (datauri == null || !Directory.Exists(datauri.LocalPath))
        {
            ResponseMessage = datauri?.LocalPath + " does not exist";
            return Task.FromResult(result);
        }

        // Filter for all aml files in the given folder
        foreach (var file in Directory.EnumerateFiles(datauri.LocalPath))
        {
            // The extension check is case-sensitive, so a file named "PLANT.AML" is skipped.
            if (file.EndsWith(".aml") || file.EndsWith(".amlx"))
            {
                var filename = Path.GetFileName(file);
                // Names that start with a dot are treated as hidden and skipped.
                if (!string.IsNullOrEmpty(filename) && !filename.StartsWith('.'))
                {
                    var model = new AMLFileMetaModel(file, data.ContentTypeFromFile(file)) { URL = Link(data, filename)?.ToString() };
                    result.Add(model);
                    if (data.ContentType == AMLFileContentType.VersionArchive)
                    {
                        // In a version archive the first three characters are removed from the
                        // displayed name, for example "abcPlant.aml" becomes "Plant.aml". The
                        // model is already in the list, so the list sees the change.
                        model.SetFileName(model.FileName.Substring(3, model.FileName.Length - 3));
                    }
                }
            }
        }
        return Task.FromResult(result);
    }

    private Task<AMLFileMetaModel?> FindJsonFileRessourcesAsync(AMLLibraryServerDataProfile data, string fileName = "")
    {
        ResponseMessage = string.Empty;
        if (data == null)
        {
            ResponseMessage = "data profile is null";
            return Task.FromResult<AMLFileMetaModel?>(null);
        }

        if (string.IsNullOrEmpty(fileName))
        {
            switch (data.ContentType)
            {
                case AMLFileContentType.PublicLibrary:
                    fileName = PublicLibraryCatalog.FileName;
                    break;
            }
        }

        var uri = Link(data, fileName);
        // An empty file name would point at the folder itself, so it is rejected along with
        // missing files.
        if (uri != null && !string.IsNullOrEmpty(fileName) && File.Exists(uri.LocalPath))
            return Task.FromResult<AMLFileMetaModel?>(new AMLFileMetaModel(uri.LocalPath, data.ContentType) { URL = uri.ToString() });

        return Task.FromResult<AMLFileMetaModel?>(null);
    }

    private Uri? Link(AMLLibraryServerDataProfile data, string filename = "")
    {
        if (ServerProfile == null) return null;
        var link = ServerProfile.ServerURL.TrimEnd('/');
        if (!string.IsNullOrEmpty(ServerProfile.BaseAddress))
            link += "/" + ServerProfile.GetResolvedBaseAddress(data).Trim('/');
        if (!string.IsNullOrEmpty(data.Folder))
            link += "/" + data.Folder.Trim('/');
        if (!string.IsNullOrEmpty(filename))
            link += "/" + filename.Trim('/');

        // A string that does not form an absolute URI yields null, which callers report as an
        // invalid link.
        if (!Uri.TryCreate(link, UriKind.Absolute, out var uri)) return null;
        return uri;
    }
}
