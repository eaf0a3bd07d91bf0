/*
 * Exercises WebDAVClient against a live WebDAV share. Each test creates its own LibraryShare and
 * writes files straight into the share's folders on disk, so results can be checked both through
 * the client and through the file system via share.Root and PathOf. ClientFor registers the
 * share's profile and fails the test unless registration succeeds, so the remaining steps start
 * from a registered client. Some calls are made on the client cast to
 * Interfaces.IAMLLibraryService, reaching the interface's CheckDataConnection, PutStreamAsync and
 * GetStreamAsync. Login failures are counted on the shared profile object, so later calls on the
 * same profile see earlier refusals.
 */
using System.Text;
using Aml.Engine.CAEX;
using Aml.Engine.Resources.Catalogue;
using Aml.Engine.Services.Model;

namespace Aml.Engine.Services.LibraryService.Tests
{
    /// <summary>
    /// The WebDAV client against the apache2 WebDAV share that test.sh starts.
    /// </summary>
    public class WebDAVClientTests
    {
        private static async Task<WebDAVClient> ClientFor(LibraryShare share)
        {
            var client = new WebDAVClient();
            Assert.True(await client.RegisterServerProfileAsync(share.Profile));
            return client;
        }

        [Fact]
        public async Task RegisterAcceptsOnlyReachableProfilesOfItsProtocol()
        {
            using var share = LibraryShare.WebDav();
            Assert.True(await new WebDAVClient().RegisterServerProfileAsync(share.Profile));
            // The HTTPS client must refuse the profile that the plain WebDAV client accepts. A
            // folder path that does not exist on the server must also make registration fail.
            Assert.False(await new WebDAVHttpsClient().RegisterServerProfileAsync(share.Profile));

            share.Profile.ServerURL = share.Profile.ServerURL.TrimEnd('/') + "/missing/";
            Assert.False(await new WebDAVClient().RegisterServerProfileAsync(share.Profile));
        }

        [Fact]
        public async Task CheckDataConnectionWritesAndRemovesAProbe()
        {
            using var share = LibraryShare.WebDav();
            var client = await ClientFor(share);

            // A successful check must leave the libs folder empty on disk, which shows that the
            // probe file was removed again.
            var (success, _) = await ((Interfaces.IAMLLibraryService)client).CheckDataConnection(share.Libraries);

            Assert.True(success);
            Assert.Empty(Directory.GetFiles(Path.Combine(share.Root, "libs")));
        }

        [Fact]
        public async Task DocumentsAreListedAndLoaded()
        {
            using var share = LibraryShare.WebDav();
            share.Write(share.Libraries, "plant.aml", LibraryShare.Plant().SaveToString(true));
            share.Write(share.Libraries, "notes.json", "{}");
            // A JSON file and a folder named like a document sit beside plant.aml. The single
            // result shows that the listing skips both.
            LibraryShare.CreateFolder(Path.Combine(share.Root, "libs", "sub.aml"));
            var client = await ClientFor(share);

            var documents = await client.GetDocumentsAsync(share.Libraries);

            var model = Assert.Single(documents);
            Assert.Equal("plant.aml", model.FileName);
            var document = Assert.IsType<CAEXDocument>(await client.LoadAMLFileAsync(model));
            Assert.Equal("PlantLib", document.SystemUnitClassLib.First().Name);
        }

        [Fact]
        public async Task PutAndGetStreamKeepTheContentAndPutReplaces()
        {
            using var share = LibraryShare.WebDav();
            var client = await ClientFor(share);

            // Both puts of a.txt must succeed. The read then returns "second" and the folder holds
            // only a.txt, so a put replaces the file rather than adding a copy.
            Assert.True((await client.PutStreamAsync(share.Libraries, "a.txt", new MemoryStream(Encoding.UTF8.GetBytes("first")))).Item1);
            Assert.True((await client.PutStreamAsync(share.Libraries, "a.txt", new MemoryStream(Encoding.UTF8.GetBytes("second")))).Item1);

            using var reader = new StreamReader(await client.GetStreamAsync(share.Libraries, "a.txt"));
            Assert.Equal("second", reader.ReadToEnd());
            Assert.Equal(new[] { "a.txt" }, Directory.GetFiles(Path.Combine(share.Root, "libs")).Select(Path.GetFileName));
        }

        [Fact]
        public async Task AnUploadedDocumentLoadsAgain()
        {
            using var share = LibraryShare.WebDav();
            var client = await ClientFor(share);

            // The document from Plant("up.aml") is uploaded, then listed and loaded again. Its
            // classes must come back in the order Pump, Sensor, Valve.
            Assert.True((await client.UploadAMLDocumentAsync(share.Libraries, LibraryShare.Plant("up.aml"), false)).Item1);

            var model = Assert.Single(await client.GetDocumentsAsync(share.Libraries));
            var document = Assert.IsType<CAEXDocument>(await client.LoadAMLFileAsync(model));
            Assert.Equal(new[] { "Pump", "Sensor", "Valve" }, document.SystemUnitClassLib.First().SystemUnitClass.Select(c => c.Name));
        }

        [Fact]
        public async Task CatalogueAndClassRepositoryAreLoaded()
        {
            using var share = LibraryShare.WebDav();
            var catalog = new PublicLibraryCatalog();
            // The catalogue holds one SystemUnitClassLib entry, PlantLib, with version 1.0.0 for
            // CAEX 3.0 and one download link. It is serialized into the admin folder under
            // PublicLibraryCatalog.FileName.
            catalog.GetOrCreate("SystemUnitClassLib").GetOrCreate("PlantLib").Versions.Add(
                new PublicLibraryCatalog.LibraryVersion { Version = "1.0.0", CAEXVersion = "3.0" }.AddDownloadLink("http://host/libs/plant.aml"));
            using (var file = File.Create(share.PathOf(share.Admin, PublicLibraryCatalog.FileName)))
                catalog.SerializeToStream().CopyTo(file);
            // A system repository is filled from the plant's first system unit class library and
            // written to the class catalogue folder under its own FileName. The client reads it
            // back with ClassRepositoryEnum.SystemUnitClass.
            var repository = new ClassRepository(ClassRepositoryEnum.System);
            repository.AddClasses(LibraryShare.Plant().SystemUnitClassLib.First());
            share.Write(share.Profile.ClassCatalogData, repository.FileName, repository.SaveToString());
            var client = await ClientFor(share);

            var loadedCatalog = await client.LoadLibraryCatalogAsync(share.Admin);
            var loadedRepository = (ClassRepository)await client.LoadClassRepositoryAsync(share.Profile.ClassCatalogData, ClassRepositoryEnum.SystemUnitClass);

            // HighestVersion, asked with CAEX version 3.0, must return the single entry added
            // above, whose only link is the one written.
            var version = loadedCatalog["SystemUnitClassLib"]["PlantLib"].HighestVersion("3.0");
            Assert.Equal("http://host/libs/plant.aml", version.AllDownloadLinks.Single().Item1);
            // Items are compared after ordering by ID, so the check does not depend on the order
            // in which either repository keeps them.
            Assert.Equal(repository.Items.OrderBy(i => i.ID), loadedRepository.Items.OrderBy(i => i.ID));
        }

        [Fact]
        public async Task ArchivedDocumentsAreNoLongerListed()
        {
            using var share = LibraryShare.WebDav();
            share.Write(share.Libraries, "old.aml", LibraryShare.Plant("old.aml").SaveToString(true));
            share.Write(share.Libraries, "new.aml", LibraryShare.Plant("new.aml").SaveToString(true));
            var client = await ClientFor(share);

            // Archiving old.aml succeeds once and returns false the second time. Afterwards the
            // listing shows only new.aml, and the archive file in the admin folder names old.aml.
            Assert.True(await client.ArchiveFile("old.aml"));
            Assert.False(await client.ArchiveFile("old.aml"));

            Assert.Equal("new.aml", Assert.Single(await client.GetDocumentsAsync(share.Libraries)).FileName);
            Assert.Contains("old.aml", File.ReadAllText(share.PathOf(share.Admin, DocumentArchive.FileName)));
        }

        [Fact]
        public async Task DeleteWithBackupAndRestoreBringTheSameFileBack()
        {
            using var share = LibraryShare.WebDav();
            var content = LibraryShare.Plant().SaveToString(true);
            share.Write(share.Libraries, "plant.aml", content);
            var client = await ClientFor(share);

            // Passing true removes the file from libs and leaves one copy in the backup folder,
            // which is listed under the original name plant.aml.
            Assert.True((await client.DeleteAsync(share.Libraries, "plant.aml", true)).Item1);
            Assert.False(File.Exists(share.PathOf(share.Libraries, "plant.aml")));
            var backup = Assert.Single(await client.GetDocumentsAsync(share.Profile.BackupData));
            Assert.Equal("plant.aml", backup.FileName);

            // Restoring by the library folder and the original name must bring back identical
            // content and empty the backup folder.
            Assert.True((await client.RestoreAsync(share.Libraries, "plant.aml")).Item1);
            Assert.Equal(content, File.ReadAllText(share.PathOf(share.Libraries, "plant.aml")));
            Assert.Empty(Directory.GetFiles(Path.Combine(share.Root, "backup")));

            // The administration restores a file of the backup folder by the name in its address.
            Assert.True((await client.DeleteAsync(share.Libraries, "plant.aml", true)).Item1);
            backup = Assert.Single(await client.GetDocumentsAsync(share.Profile.BackupData));
            // The second restore passes the backup profile and the file name taken from the
            // backup's URL. The file must still land in the library folder with the original
            // content.
            Assert.True((await client.RestoreAsync(share.Profile.BackupData, Path.GetFileName(backup.URL))).Item1);
            Assert.Equal(content, File.ReadAllText(share.PathOf(share.Libraries, "plant.aml")));
        }

        [Fact]
        public async Task ASignatureFolderHoldsOneKeyFile()
        {
            using var share = LibraryShare.WebDav();
            // The signature profile uses the admin folder and is added to AdministrationData.
            // Reading share.Profile.SignatureData afterwards must return the content of the second
            // key.
            var keys = new AMLLibraryServerDataProfile(Resources.Files.AMLFileContentType.Signature) { Folder = "admin" };
            share.Profile.AdministrationData.Add(keys);
            var client = await ClientFor(share);

            // Both key puts pass true. After the second, new.key.json is the only .key.json file
            // left in the folder, so a new key replaces the old one. The Where filter keeps the
            // folder's other files out of the check.
            Assert.True((await client.PutStreamAsync(keys, "old.key.json", new MemoryStream(Encoding.UTF8.GetBytes("old")), true)).Item1);
            Assert.True((await client.PutStreamAsync(keys, "new.key.json", new MemoryStream(Encoding.UTF8.GetBytes("new")), true)).Item1);

            using var reader = new StreamReader(await ((Interfaces.IAMLLibraryService)client).GetStreamAsync(share.Profile.SignatureData));
            Assert.Equal("new", reader.ReadToEnd());
            Assert.Equal(new[] { "new.key.json" }, Directory.GetFiles(share.PathOf(keys, "")).Select(Path.GetFileName).Where(f => f.EndsWith(".key.json")));
        }

        [Fact]
        public async Task AFolderWithoutWriteRightsRefusesAPut()
        {
            using var share = LibraryShare.WebDav();
            // The locked profile's folder exists only on disk. Both the put and the connection
            // check must fail, and the put must return a non-empty message.
            var locked = new AMLLibraryServerDataProfile(Resources.Files.AMLFileContentType.Library) { Folder = "locked" };
            Directory.CreateDirectory(Path.Combine(share.Root, "locked"));
            var client = await ClientFor(share);

            var (success, message) = await ((Interfaces.IAMLLibraryService)client).PutStreamAsync(locked, "a.txt", new MemoryStream(new byte[] { 1 }));

            Assert.False(success);
            Assert.False(string.IsNullOrEmpty(message));
            Assert.False((await ((Interfaces.IAMLLibraryService)client).CheckDataConnection(locked)).success);
        }

        [Fact]
        public async Task AFailedLoginCountsAgainstTheProfile()
        {
            // Registration still succeeds with the wrong password, so the first refused login
            // happens when documents are listed.
            using var share = LibraryShare.WebDav(password: "wrong");
            var client = await ClientFor(share);

            // A listing reads the archive and the folder: two refused logins, each counted once.
            Assert.Empty(await client.GetDocumentsAsync(share.Libraries));
            // With two refusals per listing, CanTryLogin stays true after two refusals and is
            // false by the end of the second listing. The limit therefore falls at three or four
            // refusals.
            Assert.Contains("Unauthorized", client.ResponseMessage);
            Assert.True(share.Profile.CanTryLogin);

            Assert.Empty(await client.GetDocumentsAsync(share.Libraries));
            Assert.False(share.Profile.CanTryLogin);
            // Once the limit is reached, a put returns the message about the maximum number of
            // unauthorized logins.
            Assert.Contains("maximum number of unauthorized logins",
                (await client.PutStreamAsync(share.Libraries, "a.txt", new MemoryStream(new byte[] { 1 }))).Item2);

            // A put on the same client succeeds again only after ResetFailedLogins and the correct
            // password from AML_WEBDAV_PASSWORD.
            share.Profile.ResetFailedLogins();
            share.Profile.Password = Environment.GetEnvironmentVariable("AML_WEBDAV_PASSWORD");
            Assert.True((await client.PutStreamAsync(share.Libraries, "a.txt", new MemoryStream(new byte[] { 1 }))).Item1);
        }
    }
}
