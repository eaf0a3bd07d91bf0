/*
 * Runs the editor's library-server jobs against a WebDAV share and a local folder share built by
 * LibraryShare, calling WebDAVClient, FileClient and ExternalReferenceResolver directly. Each test
 * registers the share's profile first and asserts that this succeeds before it lists or loads
 * documents. Documents are then opened by the address the listing returns. WriteContainer and
 * RootLibrary form a round trip: the first packs the plant document as the root part of an AMLX
 * container, and the second reads that root back and returns the name of its first system unit
 * class library, which every container test expects to be "PlantLib".
 */
using System.IO.Packaging;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.Resources.Files;
using Aml.Engine.Services.Model;

namespace Aml.Engine.Services.LibraryService.Tests
{
    /// <summary>
    /// The editor's library-server jobs where they run through the clients without WPF: documents
    /// of a password-protected folder opened by their address and by their folder's, the address
    /// of an edited profile, containers from a folder share and example containers in a transfer.
    /// </summary>
    public class LibraryServerTests
    {
        private static void WriteContainer(string path)
        {
            // The using declarations dispose the root stream and the container when the method
            // returns, so the file is closed before a test reopens it.
            using var container = new AutomationMLContainer(path, FileMode.Create, FileAccess.ReadWrite);
            using var root = LibraryShare.Plant().SaveToStream(true);
            // PackUriHelper.CreatePartUri turns the relative "plant.aml" into the part URI
            // "/plant.aml", under which the document becomes the container's root.
            container.AddRoot(root, PackUriHelper.CreatePartUri(new Uri("plant.aml", UriKind.Relative)));
        }

        private static string RootLibrary(AutomationMLContainer container)
        {
            // Only the first system unit class library is read, so a root document without one
            // makes First() throw.
            using var root = container.RootDocumentStream();
            return CAEXDocument.LoadFromStream(root).SystemUnitClassLib.First().Name;
        }

        [Fact]
        public async Task ADocumentOfThePasswordProtectedFolderOpensFromItsAddress()
        {
            // The share is built with the password from AML_WEBDAV_PASSWORD, so requests made with
            // its profile can authenticate.
            using var share = LibraryShare.WebDav(Environment.GetEnvironmentVariable("AML_WEBDAV_PASSWORD"));
            share.Write(share.Libraries, "plant.aml", LibraryShare.Plant().SaveToString(true));
            var client = new WebDAVClient();
            Assert.True(await client.RegisterServerProfileAsync(share.Profile));
            // Assert.Single also checks that the listing holds exactly the one written document,
            // and its URL is the address given to the resolver.
            var model = Assert.Single(await client.GetDocumentsAsync(share.Libraries));

            // The editor opens a document of the library space by the address the client lists.
            var (document, message) = await new ExternalReferenceResolver().ResolveExternalDocumentAsync(model.URL, true);

            // The resolver's message becomes the assertion text, so a failed resolve shows the
            // reason it returned.
            Assert.True(document != null, message);
            Assert.Equal("PlantLib", document.SystemUnitClassLib.First().Name);

            // The administration reads a deleted document's backup copy by the backup folder's address.
            var backup = AMLLibraryServerDataProfile.BackupFileName("plant.aml", AMLFileContentType.ApplicationInterface);
            // The copy is written straight into the backup folder under the name BackupFileName
            // builds, then resolved by the absolute URI that GetUri builds from the backup profile
            // and that name.
            share.Write(share.Profile.BackupData, backup, LibraryShare.Plant().SaveToString(true));
            (document, message) = await new ExternalReferenceResolver().ResolveExternalDocumentAsync(share.Profile.GetUri(share.Profile.BackupData, backup).ToString(), true);
            Assert.True(document != null, message);
        }

        [Fact]
        public async Task AnEditedHostNameIsTheAddressOfTheSavedProfile()
        {
            using var share = LibraryShare.WebDav();
            var url = new Uri(Environment.GetEnvironmentVariable("AML_WEBDAV_URL"));
            share.Profile.ServerURL = null;
            share.Profile.ServerName = "127.0.0.2:" + url.Port;
            // The profile goes through Serialize and LoadFromString, so the check covers the host
            // name as it is stored.
            var saved = AMLLibraryServerProfile.LoadFromString(share.Profile.Serialize());
            Assert.False(await new WebDAVClient().RegisterServerProfileAsync(saved));

            saved.ServerName = url.Authority;

            Assert.True(await new WebDAVClient().RegisterServerProfileAsync(saved));
        }

        [Fact]
        public async Task AProfileWithThePortInItsPortFieldRegistersAndListsItsDocuments()
        {
            using var share = LibraryShare.WebDav();
            share.Write(share.Libraries, "plant.aml", LibraryShare.Plant().SaveToString(true));
            share.Profile.ServerURL = null;
            // The host goes into ServerName without a port, and the port is read from
            // AML_WEBDAV_URL into PortNumber. Registration and listing must work from these two
            // fields alone.
            share.Profile.ServerName = "127.0.0.1";
            share.Profile.PortNumber = new Uri(Environment.GetEnvironmentVariable("AML_WEBDAV_URL")).Port;
            var client = new WebDAVClient();

            Assert.True(await client.RegisterServerProfileAsync(share.Profile));
            Assert.Single(await client.GetDocumentsAsync(share.Libraries));
        }

        [Fact]
        public async Task AContainerOfTheFolderShareOpens()
        {
            using var share = LibraryShare.LocalFolder();
            // The container is written through the file system into the libraries folder, not
            // uploaded through the client.
            WriteContainer(share.PathOf(share.Libraries, "plant.amlx"));
            var client = new FileClient();
            Assert.True(await client.RegisterServerProfileAsync(share.Profile));
            var model = Assert.Single(await client.GetDocumentsAsync(share.Libraries));

            // For an .amlx entry LoadAMLFileAsync must return an AutomationMLContainer. The plain
            // .aml tests get a CAEXDocument instead.
            using var container = Assert.IsType<AutomationMLContainer>(await client.LoadAMLFileAsync(model));

            Assert.Equal("PlantLib", RootLibrary(container));
        }

        [Fact]
        public async Task AnExampleContainerTakesTheTransfersContainerBranch()
        {
            using var source = LibraryShare.LocalFolder();
            var examples = source.Profile.ExampleData[0];
            WriteContainer(source.PathOf(examples, "plant.amlx"));
            var client = new FileClient();
            Assert.True(await client.RegisterServerProfileAsync(source.Profile));

            // CopyExampleFilesAsync sends ZIPFile files to CopyExampleContainerAsync, which
            // downloads them and opens them as containers.
            var file = Assert.Single(await client.GetDocumentsAsync(examples));
            // The listed example must be typed ZIPFile, which is the type the transfer sends to
            // its container branch.
            Assert.Equal(AMLFileType.ZIPFile, file.FileType);
            var download = Path.Combine(source.Root, "download.amlx");
            // The inner using blocks close both streams before the downloaded file is opened as a
            // container by its path.
            using (var stream = await client.GetStreamAsync(file.URL))
            using (var fileStream = File.Create(download))
                await stream.CopyToAsync(fileStream);

            using var container = new AutomationMLContainer(download, FileMode.Open, FileAccess.ReadWrite);
            Assert.Equal("PlantLib", RootLibrary(container));
        }
    }
}
