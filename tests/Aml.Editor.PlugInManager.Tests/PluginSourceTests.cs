/*
 * Exercises each plug-in source the manager reads from by finding a plug-in and installing it into
 * a plug-in folder: a repository served locally, a NuGet folder feed and a plain folder. It also
 * covers an update staged through a cache. Every test works below a temporary root created per
 * test-class instance and deleted in Dispose, so folder names repeated across tests never collide.
 * Folder creates nested paths on demand and returns their full path.
 */
using System.IO.Compression;
using System.Reflection;
using Aml.Editor.PlugInManager.Helper;
using Aml.Editor.PlugInManager.Loader;
using Aml.Editor.PlugInManager.ViewModels;
using NuGet.Packaging;
using NuGet.Versioning;

namespace Aml.Editor.PlugInManager.Tests;

/// <summary>
/// Each kind of source: an available plug-in is found and installed into a plug-in folder. The manager's
/// own steps that touch WPF (message boxes, the licence window) are left out.
/// </summary>
public sealed class PluginSourceTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("plugins").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    private string Folder(string name) => Directory.CreateDirectory(Path.Combine(_root, name)).FullName;

    [Fact]
    public async Task SystemSourcePluginIsFoundAndInstalled()
    {
        // The store's layout: PlugIns/<plug-in>/ with the zipped plug-in and its Metadata.xml.
        var store = Folder("store/125719807/master/PlugIns/MyPlugin");
        // The zip is built from the zip folder's contents, so MyPlugin.dll sits at the archive's
        // top level.
        File.WriteAllText(Path.Combine(Folder("zip"), "MyPlugin.dll"), "assembly");
        ZipFile.CreateFromDirectory(Path.Combine(_root, "zip"), Path.Combine(store, "MyPlugin.zip"));
        XmlReaderWriter.WriteObject(Path.Combine(store, PluginViewModel.MetadataFile),
            new PluginViewModel { Name = "MyPlugin", DisplayName = "My plug-in", Version = new Version(1, 2) });
        // Start yields the address handed to the inspector; the using declaration disposes the
        // server when the test ends.
        using var server = new GitHubServer.RepositoryServer(Path.Combine(_root, "store"));
        var inspector = new GitHubPluginInspector(server.Start());

        var plugins = inspector.ReadPlugIns(out var message);
        // An empty message means no error was reported. The message is passed as the failure text
        // so any problem shows in the test output.
        Assert.True(message == "", message);
        var plugin = Assert.Single(plugins);
        // Display name and version come from Metadata.xml, since the zip holds only the assembly.
        Assert.Equal(("My plug-in", new Version(1, 2)), (plugin.DisplayName, plugin.Version));
        var result = await inspector.DownloadPlugIn(plugin, Folder("PlugIns6"));

        Assert.True(result.Success, result.Message);
        // The folder is recorded, so that removing the plug-in deletes it.
        Assert.StartsWith(Path.Combine(_root, "PlugIns6"), plugin.DirPath);
        Assert.True(File.Exists(Path.Combine(plugin.DirPath, "MyPlugin.dll")));
        Assert.True(File.Exists(Path.Combine(plugin.DirPath, PluginViewModel.MetadataFile)));
    }

    [Fact]
    public async Task NugetSourcePluginIsFoundAndInstalled()
    {
        var feed = Folder("feed");
        // Only packages tagged as editor plug-ins are listed.
        foreach (var (id, tag) in new[] { ("AMLEditor.TestPlugin", "AMLEditorPlugin.Core"), ("AMLEditor.Library", "library") })
        {
            // Each package carries the same test assembly, renamed after the package id, in a
            // net8.0-windows7.0 lib folder; that path is checked after installation.
            var builder = new PackageBuilder { Id = id, Version = NuGetVersion.Parse("1.0.0"), Description = "AMLEditor package" };
            builder.Authors.Add("tests");
            builder.Tags.Add(tag);
            builder.Files.Add(new PhysicalPackageFile { SourcePath = Path.Combine(PluginManagerTests.TestPluginFolder, "TestPlugin.dll"), TargetPath = $"lib/net8.0-windows7.0/{id}.dll" });
            using var package = File.Create(Path.Combine(feed, $"{id}.1.0.0.nupkg"));
            builder.Save(package);
        }
        // A folder holding .nupkg files is recognised as a NuGet feed; the plain folder source
        // further down is not.
        Assert.True(new PluginSourceViewModel().IsNugetFeed(new Uri(feed)));

        var found = await NugetPluginInspector.ReadPlugIns(new Uri(feed));
        // Assert.Single shows that the package tagged library was filtered out.
        var plugin = Assert.Single(found.Result);
        Assert.Equal("AMLEditor.TestPlugin", plugin.Name);
        // The default feed of the settings is asked for dependencies too: here it is the test's feed.
        PluginManager.Properties.Settings.Default.NuGetFeed = feed;
        // The download method is private and static, so it is reached by reflection. Invoke
        // returns the Task as object, which is cast before awaiting.
        var download = typeof(NugetPluginInspector).GetMethod("DownloadPakage", BindingFlags.NonPublic | BindingFlags.Static);
        Assert.True(await (Task<bool>)download.Invoke(null, [plugin.MetaData, new Uri(feed), Folder("PlugIns6")]));

        // The package is unpacked below a folder named id.version and keeps its own lib layout.
        Assert.True(File.Exists(Path.Combine(_root, "PlugIns6", "AMLEditor.TestPlugin.1.0.0", "lib", "net8.0-windows7.0", "AMLEditor.TestPlugin.dll")));
    }

    [Fact]
    public async Task NugetFolderFeedGivenAsFileUriIsRead()
    {
        var feed = Folder("feed");

        // The feed is passed as a file URI rather than a plain path, and reading an empty feed
        // still has to succeed.
        var found = await NugetPluginInspector.ReadPlugIns(new Uri(new Uri(feed).AbsoluteUri));

        Assert.True(found.Success, found.Message);
    }

    [Fact]
    public void FolderSourcePluginIsFoundAndInstalled()
    {
        var source = Folder("source");
        var pluginFolder = Folder("source/TestPlugin");
        File.Copy(Path.Combine(PluginManagerTests.TestPluginFolder, "TestPlugin.dll"), Path.Combine(pluginFolder, "TestPlugin.dll"));
        // Only the project URL is written here; the display name checked below comes from the
        // scanned assembly.
        XmlReaderWriter.WriteObject(Path.Combine(pluginFolder, PluginViewModel.MetadataFile), new PluginViewModel { ProjectUrl = "https://example.org/test" });
        Assert.False(new PluginSourceViewModel().IsNugetFeed(new Uri(source)));

        // The scan starts at the source folder, and the plug-in is found one level down in its
        // TestPlugin folder.
        var pluginType = Assert.Single(FileSystemPlugInInspector.ScanAssembliesForExportedPlugInType(source, out _));
        var plugin = PluginViewModel.CreateFromPluginInspector(pluginType);
        // Reading the metadata after creation adds the project URL from Metadata.xml to the values
        // taken from the assembly.
        plugin.ReadMetadataFromFile();
        Assert.Equal(("TestPlugin", "https://example.org/test"), (plugin.DisplayName, plugin.ProjectUrl));
        Assert.True(FileSystemPlugInInspector.CopyAssembliesForPlugIn(source, plugin, Folder("PlugIns6"), out _));

        // The plug-in is copied into a subfolder named after it, and DirPath records that
        // subfolder.
        Assert.Equal(Path.Combine(_root, "PlugIns6", "TestPlugin"), plugin.DirPath);
        Assert.True(File.Exists(Path.Combine(plugin.DirPath, "TestPlugin.dll")));
    }

    [Fact]
    public void UpdateStagedInCacheReplacesOldVersionAtNextStart()
    {
        var installed = Folder("PlugIns6/Plugin");
        // The installed copy holds 1 and the source copy holds 2, so the final read shows which
        // version ended up installed.
        File.WriteAllText(Path.Combine(installed, "Plugin.dll"), "1");
        File.WriteAllText(Path.Combine(Folder("source/Plugin"), "Plugin.dll"), "2");
        var oldVersion = new PluginViewModel { Name = "Plugin", Version = new Version(1, 0), DirPath = installed, IsInstalled = true };
        var newVersion = new PluginViewModel { Name = "Plugin", Version = new Version(2, 0), FilePath = Path.Combine(_root, "source/Plugin/Plugin.dll") };
        // Version 2.0 counts as newer than the installed 1.0.
        Assert.True(oldVersion.IsNewVersionAvailable(newVersion));

        // The update is downloaded into the cache and staged as the manager file records each plug-in (the
        // manager file itself, PluginDataModel, touches WPF).
        Assert.True(FileSystemPlugInInspector.CopyAssembliesForPlugIn(Path.Combine(_root, "source"), newVersion, Folder("PlugInsCache6"), out _));
        // NewVersion and the flags are set before saving, because the staged plug-in is read back
        // only through the saved manager file.
        oldVersion.NewVersion = newVersion;
        oldVersion.MarkedToDelete = oldVersion.MarkedToUpdate = newVersion.MarkedToUpdate = true;
        var managerFile = Path.Combine(_root, "PlugInManager6.xml");
        XmlReaderWriter.WriteObject(managerFile, oldVersion);
        // Deleting the source shows that the later install draws on the cache alone.
        Directory.Delete(Path.Combine(_root, "source"), true);

        // At the next start the staged version is copied from the cache into the plug-in folder.
        var staged = XmlReaderWriter.ReadObject<PluginViewModel>(managerFile).NewVersion;
        Assert.True(staged.MarkedToUpdate);
        // Copying from the cache into PlugIns6 overwrites the installed Plugin.dll, which then
        // reads 2.
        Assert.True(FileSystemPlugInInspector.CopyAssembliesForPlugIn(Path.Combine(_root, "PlugInsCache6"), staged, Path.Combine(_root, "PlugIns6"), out _));
        Assert.Equal("2", File.ReadAllText(Path.Combine(installed, "Plugin.dll")));
    }
}
