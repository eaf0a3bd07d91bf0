using System.Runtime.Loader;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.PlugInManager.Loader;

namespace Aml.Editor.PlugInManager.Tests;

/// <summary>
/// Installed plug-ins: loading a plug-in folder that holds the editor's shared assemblies.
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
}
