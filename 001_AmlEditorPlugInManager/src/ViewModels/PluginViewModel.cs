using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Aml.Editor.PlugInManager.Helper;
using Aml.Editor.PlugInManager.Loader;
using NuGet.Protocol.Core.Types;

namespace Aml.Editor.PlugInManager.ViewModels;

/// <summary>
///     A plug-in as the manager lists it: installed, available from a source, or both. Its data contract is
///     the form of the manager file and of a plug-in's Metadata.xml. Plug-ins are equal when their names are.
/// </summary>
[DataContract]
public class PluginViewModel : IAMLEditorPluginMetadata
{
    public const string MetadataFile = "Metadata.xml";

    [DataMember] public string AuthorUrl { get; set; }

    /// <summary>
    ///     Folder of the plug-in's files; a removal deletes it.
    /// </summary>
    [DataMember] public string DirPath { get; set; }

    [DataMember] public string DisplayName { get; set; }

    public long? DownloadCount { get; set; }

    /// <summary>
    ///     Folder the last download put the plug-in's files into.
    /// </summary>
    public string DownloadFolder { get; set; }

    /// <summary>
    ///     The plug-in's assembly, or the address of its download.
    /// </summary>
    [DataMember] public string FilePath { get; set; }

    public bool IsAvailable { get; set; }

    public bool IsInstalled { get; set; }

    public bool IsSelected { get; set; }

    public bool IsUpdate => IsInstalled && NewVersion != null;

    [DataMember] public string License { get; set; }

    [DataMember] public string LicenseUri { get; set; }

    [DataMember] public bool MarkedToDelete { get; set; }

    [DataMember] public bool MarkedToUpdate { get; set; }

    /// <summary>
    ///     The search result of a NuGet source.
    /// </summary>
    public IPackageSearchMetadata MetaData { get; set; }

    [DataMember] public string Name { get; set; }

    /// <summary>
    ///     The newer version found in a source, or staged from the cache.
    /// </summary>
    [DataMember] public PluginViewModel NewVersion { get; set; }

    /// <summary>
    ///     The installed version this new version replaces.
    /// </summary>
    public PluginViewModel OldVersion { get; set; }

    public Uri PackageIcon { get; set; }

    [DataMember] public string PackageName { get; set; }

    /// <summary>
    ///     The loaded plug-in, for an installed one.
    /// </summary>
    public PluginManagerViewModel.AMLPlugin Plugin { get; set; }

    [DataMember] public string ProjectUrl { get; set; }

    [DataMember] public PluginSourceViewModel Source { get; set; }

    public Version Version { get; set; }

    [DataMember(Name = "Version")]
    private string VersionText
    {
        get => Version?.ToString();
        set => Version = Version.TryParse(value, out var version) ? version : null;
    }

    public static IEnumerable<PluginViewModel> CreateFromPlugin(IEnumerable<PluginManagerViewModel.AMLPlugin> plugins) =>
        plugins.Select(p =>
        {
            var plugin = CreateFromPluginInspector(p.Plugin.GetType());
            plugin.ReadMetadataFromFile();
            plugin.DisplayName = p.Plugin.DisplayName;
            plugin.IsInstalled = true;
            plugin.Plugin = p;
            return plugin;
        }).ToList();

    public static PluginViewModel CreateFromNugetPackage(IPackageSearchMetadata package) => new()
    {
        Name = package.Identity.Id,
        PackageName = package.Identity.Id,
        DisplayName = string.IsNullOrEmpty(package.Title) ? package.Identity.Id : package.Title,
        Version = package.Identity.Version.Version,
        ProjectUrl = package.ProjectUrl?.ToString(),
        License = package.LicenseMetadata?.License,
        LicenseUri = package.LicenseUrl?.ToString(),
        PackageIcon = package.IconUrl,
        DownloadCount = package.DownloadCount,
        MetaData = package
    };

    /// <summary>
    ///     A plug-in type found in an assembly: named after its assembly, whose version it has.
    /// </summary>
    public static PluginViewModel CreateFromPluginInspector(Type pluginType) => new()
    {
        Name = pluginType.Assembly.GetName().Name,
        PackageName = pluginType.Assembly.GetName().Name,
        DisplayName = pluginType.Name,
        Version = pluginType.Assembly.GetName().Version,
        FilePath = pluginType.Assembly.Location
    };

    public override bool Equals(object obj) => obj is PluginViewModel plugin && plugin.Name == Name;

    public override int GetHashCode() => Name?.GetHashCode() ?? 0;

    public bool IsNewVersionAvailable(PluginViewModel plugin) =>
        plugin.Version != null && (Version == null || plugin.Version > Version);

    /// <summary>
    ///     Takes the description of the Metadata.xml in the plug-in's folder, where there is one.
    /// </summary>
    public void ReadMetadataFromFile()
    {
        var folder = string.IsNullOrEmpty(DirPath) ? Path.GetDirectoryName(FilePath) : DirPath;
        if (string.IsNullOrEmpty(folder) || !File.Exists(Path.Combine(folder, MetadataFile))) return;
        var metadata = XmlReaderWriter.ReadObject<PluginViewModel>(Path.Combine(folder, MetadataFile));
        if (metadata == null) return;
        DisplayName = metadata.DisplayName ?? DisplayName;
        AuthorUrl = metadata.AuthorUrl ?? AuthorUrl;
        ProjectUrl = metadata.ProjectUrl ?? ProjectUrl;
        License = metadata.License ?? License;
        LicenseUri = metadata.LicenseUri ?? LicenseUri;
    }
}
