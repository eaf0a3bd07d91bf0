/*
 * Runs FileClient against a temporary share folder. It covers registration, connection probing,
 * listing, loading and uploading documents, raw stream transfer, signature key lookup, catalogue
 * and class repository loading, and delete with backup and restore. ClientFor registers the
 * share's profile before any other call, and every test goes through it. Each share is disposed by
 * its using declaration when the test ends.
 */
using System.Text;
using Aml.Engine.CAEX;
using Aml.Engine.Resources.Catalogue;
using Aml.Engine.Services.Model;

namespace Aml.Engine.Services.LibraryService.Tests
{
    /// <summary>
    /// The file share client against a temporary folder.
    /// </summary>
    public class FileClientTests
    {
        private static async Task<FileClient> ClientFor(LibraryShare share)
        {
            var client = new FileClient();
            Assert.True(await client.RegisterServerProfileAsync(share.Profile));
            return client;
        }

        [Fact]
        public async Task RegisterAcceptsOnlyExistingFoldersOfItsProtocol()
        {
            using var share = LibraryShare.LocalFolder();
            await ClientFor(share);

            // A profile naming another protocol is refused, and so is a server folder that does
            // not exist.
            share.Profile.NetworkProtocol = NetworkProtocolEnum.WebDAV;
            Assert.False(await new FileClient().RegisterServerProfileAsync(share.Profile));
            share.Profile.NetworkProtocol = NetworkProtocolEnum.File;
            share.Profile.ServerURL += "/missing";
            Assert.False(await new FileClient().RegisterServerProfileAsync(share.Profile));
        }

        [Fact]
        public async Task CheckDataConnectionWritesAndRemovesAProbe()
        {
            using var share = LibraryShare.LocalFolder();
            var client = await ClientFor(share);

            // The probe written into the libraries folder is deleted again, so the folder is left
            // empty.
            Assert.True((await client.CheckDataConnection(share.Libraries)).success);
            Assert.Empty(Directory.GetFiles(Path.Combine(share.Root, "libs")));
            // A data profile whose folder is missing fails the probe.
            Assert.False((await client.CheckDataConnection(new AMLLibraryServerDataProfile { Folder = "missing" })).success);
        }

        [Fact]
        public async Task DocumentsAreListedAndLoadedAndUploaded()
        {
            using var share = LibraryShare.LocalFolder();
            var client = await ClientFor(share);
            Assert.True((await client.UploadAMLDocumentAsync(share.Libraries, LibraryShare.Plant(), false)).success);
            // Only the uploaded AML document is listed; the .json file and the dot-prefixed file
            // are skipped.
            share.Write(share.Libraries, "notes.json", "{}");
            share.Write(share.Libraries, ".hidden.aml", "");

            var model = Assert.Single(await client.GetDocumentsAsync(share.Libraries));

            // The listed model is enough to load the document back as a CAEXDocument.
            var document = Assert.IsType<CAEXDocument>(await client.LoadAMLFileAsync(model));
            Assert.Equal("PlantLib", document.SystemUnitClassLib.First().Name);
        }

        [Fact]
        public async Task PutAndGetStreamKeepTheContent()
        {
            using var share = LibraryShare.LocalFolder();
            var client = await ClientFor(share);

            Assert.True((await client.PutStreamAsync(share.Libraries, "a.txt", new MemoryStream(Encoding.UTF8.GetBytes("content")))).success);

            using var reader = new StreamReader(await client.GetStreamAsync(share.Libraries, "a.txt"));
            Assert.Equal("content", reader.ReadToEnd());
            // A missing file yields null rather than an exception.
            Assert.Null(await client.GetStreamAsync(share.Libraries, "missing.txt"));
        }

        [Fact]
        public async Task ASignatureFolderHoldsOneKeyFile()
        {
            using var share = LibraryShare.LocalFolder();
            // The signature folder is added to the profile's administration data before the
            // profile is registered.
            var keys = new AMLLibraryServerDataProfile(Resources.Files.AMLFileContentType.Signature) { Folder = "admin" };
            share.Profile.AdministrationData.Add(keys);
            var client = await ClientFor(share);

            await client.PutStreamAsync(keys, "old.key.json", new MemoryStream(Encoding.UTF8.GetBytes("old")));
            await client.PutStreamAsync(keys, "new.key.json", new MemoryStream(Encoding.UTF8.GetBytes("new")));

            // Asking by profile alone returns one key, and with two key files present the test
            // expects the second one written.
            using var reader = new StreamReader(await ((Interfaces.IAMLLibraryService)client).GetStreamAsync(share.Profile.SignatureData));
            Assert.Equal("new", reader.ReadToEnd());
        }

        [Fact]
        public async Task CatalogueAndClassRepositoryAreLoaded()
        {
            using var share = LibraryShare.LocalFolder();
            var catalog = new PublicLibraryCatalog();
            // GetOrCreate builds the library-kind entry with PlantLib inside it, which the indexer
            // lookups below read back.
            catalog.GetOrCreate("SystemUnitClassLib").GetOrCreate("PlantLib");
            using (var file = File.Create(share.PathOf(share.Profile.LibraryCatalogData, PublicLibraryCatalog.FileName)))
                catalog.SerializeToStream().CopyTo(file);
            var repository = new ClassRepository(ClassRepositoryEnum.Role);
            // An empty JSON array is written as the role repository file, under the name given by
            // the repository's FileName.
            share.Write(share.Profile.ClassCatalogData, repository.FileName, "[]");
            var client = await ClientFor(share);

            Assert.NotNull((await client.LoadLibraryCatalogAsync(share.Profile.LibraryCatalogData))["SystemUnitClassLib"]["PlantLib"]);
            Assert.NotNull(await client.LoadClassRepositoryAsync(share.Profile.ClassCatalogData, ClassRepositoryEnum.RoleClass));
            // Only a role repository file exists, so asking for an interface repository gives
            // null.
            Assert.Null(await client.LoadClassRepositoryAsync(share.Profile.ClassCatalogData, ClassRepositoryEnum.Interface));
        }

        [Fact]
        public async Task DeleteWithBackupAndRestoreBringTheSameFileBack()
        {
            using var share = LibraryShare.LocalFolder();
            share.Write(share.Libraries, "plant.aml", "content");
            var client = await ClientFor(share);

            // Deleting with backup puts the file into the backup folder, where it is listed as
            // plant.aml.
            Assert.True((await client.DeleteAsync(share.Libraries, "plant.aml", true)).success);
            Assert.Equal("plant.aml", Assert.Single(await client.GetDocumentsAsync(share.Profile.BackupData)).FileName);

            // RestoreAsync takes the name the file has on disk in the backup folder, so that name
            // is read from the folder itself.
            Assert.True((await client.RestoreAsync(share.Profile.BackupData, Path.GetFileName(Directory.GetFiles(Path.Combine(share.Root, "backup")).Single()))).success);
            Assert.Equal("content", File.ReadAllText(share.PathOf(share.Libraries, "plant.aml")));

            // Without backup the file is only removed: the backup folder stays empty, and
            // restoring through the libraries profile fails.
            Assert.True((await client.DeleteAsync(share.Libraries, "plant.aml", false)).success);
            Assert.Empty(Directory.GetFiles(Path.Combine(share.Root, "backup")));
            Assert.False((await client.RestoreAsync(share.Libraries, "plant.aml")).success);
        }
    }
}
