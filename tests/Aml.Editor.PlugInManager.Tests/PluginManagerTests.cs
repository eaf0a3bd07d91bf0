using System.Runtime.Loader;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.PlugInManager.Loader;
using Aml.Editor.PlugInManager.ViewModels;

namespace Aml.Editor.PlugInManager.Tests;

/// <summary>
/// Installed plug-ins and their sources: loading a plug-in folder that holds the editor's shared assemblies, the
/// plug-in store among the built-in sources.
/// </summary>
public sealed class PluginManagerTests : IDisposable
{
    /// <summary>
    /// The build output of tests/TestPlugin: the plug-in with the contracts and the engine beside it.
    /// </summary>
    internal static readonly string TestPluginFolder = AppContext.BaseDirectory.Replace("Aml.Editor.PlugInManager.Tests", "TestPlugin");

    private readonly string _root = Directory.CreateTempSubdirectory("plugins").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public void PluginFolderWithSharedAssembliesIsFoundAndLoads()
    {
        FileSystemPlugInInspector.DirectoryCopy(TestPluginFolder, Path.Combine(_root, "TestPlugin"), true);

        var pluginType = Assert.Single(FileSystemPlugInInspector.ScanAssembliesForExportedPlugInType(_root, out var report));
        Assert.Equal("", report.ToString());
        // The plug-in has a context of its own; the editor's contracts are shared with it.
        Assert.NotSame(AssemblyLoadContext.Default, AssemblyLoadContext.GetLoadContext(pluginType.Assembly));
        Assert.IsAssignableFrom<IAMLEditorPlugin>(Activator.CreateInstance(pluginType));
    }

    [Fact]
    public void PluginStoreIsBuiltInSourceAtAddressOfSettings()
    {
        PluginManager.Properties.Settings.Default.PlugInStore = "http://localhost:8080/";
        var fresh = new PluginDataModel();
        fresh.PluginDataInitializer();
        // A list saved before has its sources kept and gains the store.
        var saved = new PluginDataModel { PlugInSources = [new PluginSourceViewModel { Name = "Folder", SourceLocation = _root }] };
        saved.PluginDataInitializer();

        foreach (var data in new[] { fresh, saved })
            Assert.Equal(["All sources", "System", "NuGet"], data.PlugInSources.Take(3).Select(s => s.Name));
        Assert.Equal("http://localhost:8080/", saved.PlugInSources[1].SourceLocation);
        Assert.True(saved.PlugInSources[1].IsSystem && saved.PlugInSources[1].IsActive);
    }
}
