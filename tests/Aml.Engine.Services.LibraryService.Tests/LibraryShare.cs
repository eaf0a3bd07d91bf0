using Aml.Engine.CAEX;
using Aml.Engine.Resources.Files;
using Aml.Engine.Services.Model;

// The WebDAV clients share one HttpClient whose headers each request sets, so the tests run one
// at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Aml.Engine.Services.LibraryService.Tests
{
    /// <summary>
    /// A library server laid out for a test: a base folder with one folder for libraries,
    /// examples, the catalogue and administration files, the class catalogue and backups, and a
    /// profile that points at it, either through the WebDAV share that test.sh starts or as a
    /// plain folder.
    /// </summary>
    internal sealed class LibraryShare : IDisposable
    {
        private LibraryShare(string root, AMLLibraryServerProfile profile)
        {
            Root = root;
            Profile = profile;
            profile.LibraryData.Add(new AMLLibraryServerDataProfile(AMLFileContentType.Library) { Folder = "libs" });
            profile.ExampleData.Add(new AMLLibraryServerDataProfile(AMLFileContentType.Example) { Folder = "examples" });
            profile.AdministrationData.Add(new AMLLibraryServerDataProfile(AMLFileContentType.LibraryCatalog) { Folder = "admin" });
            profile.AdministrationData.Add(new AMLLibraryServerDataProfile(AMLFileContentType.ClassCatalog) { Folder = "classes" });
            profile.BackupData = new AMLLibraryServerDataProfile(AMLFileContentType.Backup) { Folder = "backup" };
            foreach (var folder in new[] { "libs", "examples", "admin", "classes", "backup" })
                CreateFolder(Path.Combine(root, folder));
        }

        public string Root { get; }

        public AMLLibraryServerProfile Profile { get; }

        public AMLLibraryServerDataProfile Libraries => Profile.LibraryData[0];

        public AMLLibraryServerDataProfile Admin => Profile.AdministrationData[0];

        /// <summary>
        /// A share on the WebDAV server, below its "private" folder (which needs a login) when a
        /// password is given.
        /// </summary>
        public static LibraryShare WebDav(string password = null)
        {
            var url = Environment.GetEnvironmentVariable("AML_WEBDAV_URL");
            var root = Environment.GetEnvironmentVariable("AML_WEBDAV_ROOT");
            Assert.False(string.IsNullOrEmpty(url), "AML_WEBDAV_URL is not set: run the tests through test.sh");
            var baseAddress = (password != null ? "private/" : "") + "lib" + Guid.NewGuid().ToString("N");
            var profile = new AMLLibraryServerProfile
            {
                ServerName = "local", ServiceName = "test", ServerURL = url, BaseAddress = baseAddress,
                NetworkProtocol = NetworkProtocolEnum.HTTP, AccessRights = AccessRightsEnum.Write,
                UserName = password != null ? Environment.GetEnvironmentVariable("AML_WEBDAV_USER") : null,
                Password = password
            };
            var share = new LibraryShare(Path.Combine(root, baseAddress), profile);
            return share;
        }

        public static LibraryShare LocalFolder()
        {
            var root = Path.Combine(Path.GetTempPath(), "lib" + Guid.NewGuid().ToString("N"));
            var profile = new AMLLibraryServerProfile
            {
                ServerName = "local", ServiceName = "test", ServerURL = new Uri(root).AbsoluteUri,
                NetworkProtocol = NetworkProtocolEnum.Cifs, AccessRights = AccessRightsEnum.Write
            };
            return new LibraryShare(root, profile);
        }

        public string PathOf(AMLLibraryServerDataProfile data, string fileName) => Path.Combine(Root, data.Folder, fileName);

        public void Write(AMLLibraryServerDataProfile data, string fileName, string content)
            => File.WriteAllText(PathOf(data, fileName), content);

        public void Dispose() => Directory.Delete(Root, true);

        /// <summary>
        /// A folder that the WebDAV server, which runs as another user, may write to.
        /// </summary>
        public static void CreateFolder(string path)
        {
            Directory.CreateDirectory(path);
            File.SetUnixFileMode(path, (UnixFileMode)0b111_111_111);
        }

        /// <summary>
        /// A small CAEX 3.0 document with one system unit class library.
        /// </summary>
        public static CAEXDocument Plant(string fileName = "plant.aml") => CAEXDocument.LoadFromString(
            $"""
            <CAEXFile FileName="{fileName}" SchemaVersion="3.0" xmlns="http://www.dke.de/CAEX">
              <SystemUnitClassLib Name="PlantLib">
                <Version>1.0.0</Version>
                <SystemUnitClass Name="Pump" ID="id-pump">
                  <SystemUnitClass Name="Centrifugal" ID="id-centrifugal" RefBaseClassPath="PlantLib/Pump" />
                </SystemUnitClass>
                <SystemUnitClass Name="Sensor" ID="id-sensor" />
                <SystemUnitClass Name="Valve" ID="id-valve" />
              </SystemUnitClassLib>
            </CAEXFile>
            """);
    }
}
