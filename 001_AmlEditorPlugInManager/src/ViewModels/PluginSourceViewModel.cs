using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Aml.Editor.PlugInManager.ViewModels;

/// <summary>
///     A place to look for plug-ins: a NuGet feed, a folder of plug-in assemblies or the system plug-in store.
///     Sources are equal when their names are.
/// </summary>
[DataContract]
public class PluginSourceViewModel : INotifyPropertyChanged
{
    /// <summary>
    ///     The entry that stands for all active sources together.
    /// </summary>
    public static readonly PluginSourceViewModel AllSources = new() { Name = "All sources", IsAll = true, IsActive = true };

    /// <summary>
    ///     The public NuGet feed of the settings.
    /// </summary>
    public static readonly PluginSourceViewModel PublicSource = new()
    {
        Name = "NuGet", IsPublic = true, IsActive = true,
        SourceLocation = PluginManager.Properties.Settings.Default.NuGetFeed
    };

    /// <summary>
    ///     The system plug-in store at the address of the settings.
    /// </summary>
    public static PluginSourceViewModel SystemSource => new()
    {
        Name = "System", IsSystem = true, IsActive = true,
        SourceLocation = PluginManager.Properties.Settings.Default.PlugInStore
    };

    private string _name;
    private string _sourceLocation;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    ///     Raised when the location changes, so that the source is searched again.
    /// </summary>
    public event EventHandler UpdateSource;

    [DataMember] public bool AddNugetPrerelease { get; set; }

    [DataMember] public bool IsActive { get; set; } = true;

    [DataMember] public bool IsAll { get; set; }

    [DataMember] public bool IsFilterDisabled { get; set; }

    [DataMember] public bool IsPublic { get; set; }

    /// <summary>
    ///     The system plug-in store, a repository read through the GitHub interface.
    /// </summary>
    [DataMember] public bool IsSystem { get; set; }

    [DataMember]
    public string Name
    {
        get => _name;
        set
        {
            _name = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
        }
    }

    [DataMember]
    public string SourceLocation
    {
        get => _sourceLocation;
        set
        {
            if (_sourceLocation == value) return;
            _sourceLocation = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SourceLocation)));
            UpdateSource?.Invoke(this, EventArgs.Empty);
        }
    }

    public override bool Equals(object obj) => obj is PluginSourceViewModel source && source.Name == Name;

    public override int GetHashCode() => Name?.GetHashCode() ?? 0;

    /// <summary>
    ///     A local folder is a NuGet feed when it holds packages; otherwise it holds plug-in assemblies.
    /// </summary>
    public bool IsNugetFeed(Uri uri) => Directory.Exists(uri.LocalPath)
        && Directory.EnumerateFiles(uri.LocalPath, "*.nupkg", SearchOption.AllDirectories).Any();
}
