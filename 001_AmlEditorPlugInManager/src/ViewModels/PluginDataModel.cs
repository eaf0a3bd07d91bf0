/*
 * Keeps the persisted list of plugin sources, the managed plugins and the selected source, and
 * routes the reading and downloading of plugins by the kind of source. After the data is
 * deserialized, PluginDataInitializer has to run before the other members are used. It merges in
 * the built-in sources and restores the selection. ReadAvailablePlugIns and DownloadFromSource
 * both begin by parsing the source location as an absolute URI. File URIs go either to a NuGet
 * feed or to a file-system scan. Any other scheme needs an internet connection and then goes to
 * the system inspector or the NuGet inspector. Failures end in an empty result or false, and any
 * message is shown in a MessageBox.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Aml.Editor.PlugInManager.Loader;

namespace Aml.Editor.PlugInManager.ViewModels;

/// <summary>
///     Holds Source and PlugIn information
/// </summary>
[DataContract]
public class PluginDataModel : INotifyPropertyChanged
{
    /// <summary>
    /// Backing field for SelectedIndex; it is not a DataMember, so it is not persisted.
    /// </summary>
    private int _selectedIndex;
    /// <summary>
    /// Backing field for SelectedSource; the selection is persisted only through
    /// SelectedPluginSourceName.
    /// </summary>
    private PluginSourceViewModel _selectedSource;

    /// <summary>
    ///     Normal PropertyChanged event.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    ///     PlugInSource Initialization data.
    /// </summary>
    public void PluginDataInitializer()
    {
        // A null list means nothing was deserialized, so the built-in sources are created
        // fresh with "all sources" selected.
        if (PlugInSources == null)
        {
            PlugInSources = new ObservableCollection<PluginSourceViewModel>
            {
                PluginSourceViewModel.AllSources,
                PluginSourceViewModel.SystemSource,
                PluginSourceViewModel.PublicSource
            };
            SelectedSource = PluginSourceViewModel.AllSources;
        }
        else
        {
            // Each missing built-in source is inserted at index 0. Adding Public, then System,
            // then All leaves the list starting All, System, Public, which is the same order as a
            // fresh list.
            AddPlugInSource(PluginSourceViewModel.PublicSource);
            AddPlugInSource(PluginSourceViewModel.SystemSource);
            AddPlugInSource(PluginSourceViewModel.AllSources);

            // The getter reads SelectedSource's name, so this re-resolves the selection against
            // the merged list. An empty name falls back to all sources, and a name with no match
            // leaves SelectedSource null.
            SelectedSource = !string.IsNullOrEmpty(SelectedPluginSourceName)
                ? PlugInSources.FirstOrDefault(s => s.Name == SelectedPluginSourceName)
                : PluginSourceViewModel.AllSources;
        }

        // After initialization ManagedPlugIns is never null.
        if (ManagedPlugIns == null) ManagedPlugIns = [];
    }

    /// <summary>
    /// Calls the wininet function on each read and discards the connection flags; every read or
    /// download from a non-file URI is gated on it.
    /// </summary>
    public static bool CheckNet => NativeMethods.InternetGetConnectedState(out _);

    /// <summary>
    ///     Gets or sets the managed PlugInlist.
    /// </summary>
    /// <value>
    ///     The managed list.
    /// </value>
    [DataMember(Name = "ManagedPlugIns")]
    public List<PluginViewModel> ManagedPlugIns { get; set; }

    [DataMember] public ObservableCollection<PluginSourceViewModel> PlugInSources { get; set; }

    /// <summary>
    /// Each get builds a default view over a new filtered enumerable. A change to IsActive shows up
    /// only once bindings re-read this property, which UpdateSource triggers.
    /// </summary>
    public ICollectionView ActivePlugInSources => CollectionViewSource.GetDefaultView(
        PlugInSources.Where(p => p.IsActive));

    /// <summary>
    ///     Gets or sets the index of the selected.
    /// </summary>
    public int SelectedIndex
    {
        get => _selectedIndex;
        set
        {
            // Setting the same value again raises no notification.
            if (_selectedIndex == value) return;
            _selectedIndex = value;
            RaisePropertyChanged("SelectedIndex");
        }
    }

    /// <summary>
    /// The selection is persisted by name rather than by object. The setter looks the name up in
    /// PlugInSources, so that list must already be set, and an unknown name selects null.
    /// </summary>
    [DataMember]
    public string SelectedPluginSourceName
    {
        get => SelectedSource?.Name;
        set => SelectedSource = PlugInSources.FirstOrDefault(s => s.Name == value);
    }

    /// <summary>
    ///     Gets or sets the list.
    /// </summary>
    /// <value>
    ///     The list.
    /// </value>
    public PluginSourceViewModel SelectedSource
    {
        get => _selectedSource;
        set
        {
            if (_selectedSource == value) return;
            _selectedSource = value;
            RaisePropertyChanged("SelectedSource");
        }
    }

    /// <summary>
    ///     Downloads the specified plug in into the download folder.
    /// </summary>
    /// <param name="source">The source.</param>
    /// <param name="plugin">The plug in.</param>
    /// <param name="downloadFolder">The dir.</param>
    /// <returns>
    ///     <c>true</c> if successfull; otherwise <c>false</c>.
    /// </returns>
    internal static bool DownloadFromFileSystem(PluginSourceViewModel source, PluginViewModel plugin, string downloadFolder)
    {
        // On failure, the inspector's report is shown only when its text is non-empty.
        // Dispatcher.CurrentDispatcher is the dispatcher of the calling thread.
        if (!FileSystemPlugInInspector.CopyAssembliesForPlugIn(source.SourceLocation, plugin, downloadFolder, out var report))
        {
            if (!string.IsNullOrEmpty(report?.ToString())) Dispatcher.CurrentDispatcher.Invoke(() => MessageBox.Show(report.ToString(), "PlugIn Manager", MessageBoxButton.OK, MessageBoxImage.Information));

            return false;
        }

        // After a successful copy, the plugin's metadata is re-read from the files.
        plugin.ReadMetadataFromFile();
        return true;
    }

    /// <summary>
    ///     Downloads the specified plug in into the download folder.
    /// </summary>
    /// <param name="source">The source.</param>
    /// <param name="plugin">The plug in.</param>
    /// <param name="downloadFolder">The dir.</param>
    /// <returns>
    ///     <c>true</c> if successfull; otherwise <c>false</c>.
    /// </returns>
    internal static async Task<bool> DownloadFromSource(PluginSourceViewModel source, PluginViewModel plugin, string downloadFolder)
    {
        // A relative or malformed location returns false before any I/O.
        if (!Uri.TryCreate(source.SourceLocation, UriKind.Absolute, out var uri)) return false;
        if (uri.Scheme == Uri.UriSchemeFile)
        {
            // A file-scheme location can still be a NuGet feed; the source itself decides this.
            if (source.IsNugetFeed(uri))
            {
                //dont check internet connection.
                //the call will reach out the sever anyhow
                return await DownloadFromNuget(source, uri, plugin, downloadFolder);
            }

            return DownloadFromFileSystem(source, plugin, downloadFolder);
        }

        // The connection check applies only to locations that are not file URIs.
        if (!CheckNet) return false;

        if (source.IsSystem) return await DownloadFromSystem(source, uri, plugin, downloadFolder);

        // A source that is neither system nor public short-circuits to false without downloading
        // anything.
        return source.IsPublic && await DownloadFromNuget(source, uri, plugin, downloadFolder);
    }

    /// <summary>
    ///     Gets the list of plugins of the source
    /// </summary>
    /// <param name="updatedSource">Source</param>
    /// <returns>List of plugins</returns>
    internal IEnumerable<PluginViewModel> ReadAvailablePlugIns(PluginSourceViewModel updatedSource = null)
    {
        // An explicit source bypasses the selection entirely.
        if (updatedSource != null) return ReadFromSource(updatedSource);

        if (SelectedSource == null) return [];

        // Any selection other than the all-sources entry is read on its own.
        if (!SelectedSource.Equals(PluginSourceViewModel.AllSources)) return ReadFromSource(SelectedSource);

        var aggregate = Enumerable.Empty<PluginViewModel>();
        // Aggregate calls ReadFromSource for each active source except the all-sources entry, and
        // Concat joins the results in list order. For example, active All, System and Public yield
        // System's plugins followed by Public's.
        return ActivePlugInSources.Cast<PluginSourceViewModel>()
            .Where(source => !source.IsAll).Aggregate(aggregate, (current, source) => current.Concat(ReadFromSource(source)));
    }

    /// <summary>
    /// Raising this makes bindings re-read ActivePlugInSources, which builds a freshly filtered
    /// view.
    /// </summary>
    internal void UpdateSource() => RaisePropertyChanged("ActivePlugInSources");

    /// <summary>
    ///     Adds a new plugin source to PlugInSources
    /// </summary>
    /// <param name="defaultSystemSource">
    ///     The AML PlugIn repository source called System in
    ///     <see cref="PluginSourceViewModel" />
    /// </param>
    private void AddPlugInSource(PluginSourceViewModel defaultSystemSource)
    {
        // Matching uses Equals, so a persisted entry is kept with its other settings and only its
        // location is refreshed to the built-in value.
        var existingEntry = PlugInSources.FirstOrDefault(p => p.Equals(defaultSystemSource));
        if (existingEntry == null)
        {
            PlugInSources.Insert(0, defaultSystemSource);
        }
        else if (existingEntry.SourceLocation != defaultSystemSource.SourceLocation)
        {
            existingEntry.SourceLocation = defaultSystemSource.SourceLocation;
        }
    }

    private static async Task<bool> DownloadFromNuget(PluginSourceViewModel source, Uri uri, PluginViewModel plugin, string downloadFolder)
    {
        // Unlike DownloadFromSystem, the message is shown on any failure, even when its text is
        // empty.
        var result = await NugetPluginInspector.DownloadPlugIn(uri, plugin, downloadFolder);
        if (result.Success) return true;
        Dispatcher.CurrentDispatcher.Invoke(() => MessageBox.Show(result.Message, "PlugIn Manager", MessageBoxButton.OK, MessageBoxImage.Information));
        return false;
    }

    private static async Task<bool> DownloadFromSystem(PluginSourceViewModel source, Uri uri, PluginViewModel plugin, string downloadFolder)
    {
        // A new inspector is created for the source URI on each download.
        var result = await new GitHubPluginInspector(uri).DownloadPlugIn(plugin, downloadFolder);
        if (result.Success) return true;
        if (!string.IsNullOrEmpty(result.Message))
            Dispatcher.CurrentDispatcher.Invoke(() => MessageBox.Show(result.Message, "PlugIn Manager", MessageBoxButton.OK, MessageBoxImage.Information));
        return false;
    }

    private void RaisePropertyChanged(string pName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pName));

    private static IEnumerable<PluginViewModel> ReadFromFileSystem(PluginSourceViewModel source)
    {
        // A missing directory yields an empty list rather than an exception.
        if (!Directory.Exists(source.SourceLocation)) return [];

        var plugins = FileSystemPlugInInspector.ScanAssembliesForExportedPlugInType(source.SourceLocation, out _)
            .Select(PluginViewModel.CreateFromPluginInspector).ToList();
        // Each scanned plugin is linked to its source, marked available, and has its metadata read
        // from its file.
        plugins.ForEach(p =>
        {
            p.Source = source;
            p.IsAvailable = true;
            p.ReadMetadataFromFile();
        });
        return plugins;
    }

    private static async Task<IEnumerable<PluginViewModel>> ReadFromNuget(PluginSourceViewModel source, Uri uri)
    {
        var nugetPlugin = await NugetPluginInspector.ReadPlugIns(uri);
        // A failed feed read yields an empty list and shows no message.
        if (!nugetPlugin.Success) return [];
        nugetPlugin.Result.ForEach(p =>
        {
            p.Source = source;
            p.IsAvailable = true;
        });
        return nugetPlugin.Result;
    }

    private static IEnumerable<PluginViewModel> ReadFromSource(PluginSourceViewModel source)
    {
        // The routing mirrors DownloadFromSource but runs synchronously, so NuGet reads block on
        // .Result until the feed responds.
        if (!Uri.TryCreate(source.SourceLocation, UriKind.Absolute, out var uri)) return [];

        if (uri.Scheme == Uri.UriSchemeFile)
            return source.IsNugetFeed(uri) ? ReadFromNuget(source, uri).Result : ReadFromFileSystem(source);

        if (!CheckNet) return [];

        // System sources are read through the inspector on each call, and nothing is cached.
        if (source.IsSystem) return ReadFromSystem(source, uri);

        return source.IsPublic ? ReadFromNuget(source, uri).Result : [];
    }

    private static IEnumerable<PluginViewModel> ReadFromSystem(PluginSourceViewModel source, Uri uri)
    {
        // Any error text is shown directly with MessageBox, without going through a dispatcher,
        // and the returned plugins are still used.
        var plugins = new GitHubPluginInspector(uri).ReadPlugIns(out var error);
        if (!string.IsNullOrEmpty(error))
            MessageBox.Show(error, "PlugIn Manager", MessageBoxButton.OK, MessageBoxImage.Information);
        plugins.ForEach(p =>
        {
            p.Source = source;
            p.IsAvailable = true;
        });

        return plugins;
    }

    public class NativeMethods
    {
        /// <summary>
        /// P/Invoke into the Windows wininet library; the reserved argument defaults to 0.
        /// </summary>
        [DllImport("wininet.dll")]
        // ReSharper disable once MemberHidesStaticFromOuterClass
        internal static extern bool InternetGetConnectedState(out int Description, int ReservedValue = 0);
    }
}
