/*
 * View model for a dialog that collects an alias and a path for an external library reference,
 * checking both through IDataErrorInfo and through IsValid, which gates the OK command. The Mode
 * string selects the title, whether Path is turned into a full file path, and which file dialog
 * SelectFileCommand opens. Checks compare against the caller-filled UsedAliasNames and UsedPaths
 * lists, and through VersionIsUsed against the selected server's catalog and the main document's
 * references. Mode should be set before Path is assigned, because the Path setter reads it.
 */
namespace Aml.Editor.ViewModels.Dialogs;

using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Engine.CAEX;
using Aml.Engine.Resources.Catalogue;
using Microsoft.Win32;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

[SuppressMessage("CodeQuality", "IDE0079:Unnötige Unterdrückung entfernen", Justification = "<Ausstehend>")]
public class SplitDialogViewModel : ServerDialogViewModel, IDataErrorInfo
{
    private bool _pathIsReadonly;
    private string _alias;
    private string _path;
    private readonly string _invoker;

    public List<string> UsedAliasNames { get; set; } = new List<string>();
    public List<string> UsedPaths { get; set; } = new List<string>();

    public SplitDialogViewModel(string invoker)
    {
        _invoker = invoker;
    }
    /// <summary>
    /// Returns the error text for a bound property name, with an empty string meaning no error. The
    /// Path rules are tried in order (empty, already used, other version referenced), so only the
    /// first failure is reported.
    /// </summary>
    public virtual string this[string columnName] => columnName switch
    {
        "Alias" => string.IsNullOrEmpty(Alias)
            ? "ALias shoud not be empty"
            : (!CAEXExternalReferenceEditor.IsUnique(Alias, ExternalReference, UsedAliasNames))
                ? "Alias shall be unique."
                : "",
        "Path" => string.IsNullOrEmpty(Path)
            ? "Path should not be empty"
            : (CAEXExternalReferenceEditor.IsUsed(Path, ExternalReference, UsedPaths))
                ? "The path is already assigned to an external reference. Please enter a different path."
                : (VersionIsUsed())
                    ? "Other versions of the libraries are already referenced"
                    : "",
        _ => "",
    };

    public bool PathIsReadOnly
    {
        get => _pathIsReadonly;
        set => Set(ref _pathIsReadonly, value, nameof(PathIsReadOnly));
    }

    public ExternalReferenceType ExternalReference { get; set; }

    public virtual bool IsValid
    {
        get
        {
            if (string.IsNullOrWhiteSpace(Alias) || string.IsNullOrWhiteSpace(Path))
            {
                return false;
            }

            // When an existing reference is edited, it must still belong to a document that has a
            // CAEXFile, otherwise the dialog is invalid.
            if (ExternalReference != null && ExternalReference.CAEXDocument?.CAEXFile == null)
            {
                return false;
            }

            return CAEXExternalReferenceEditor.IsUnique(Alias, ExternalReference, UsedAliasNames)
                && !CAEXExternalReferenceEditor.IsUsed(Path, ExternalReference, UsedPaths)
                && !VersionIsUsed();
        }
    }

    /// <summary>
    /// True when Path is a download link of a catalog library version while the main document
    /// already references a link of a version with the same library name. Example: the document
    /// references version 1.0 of library X and Path is the link of version 2.0 of X, so links holds
    /// 1.0, usedLibraries holds 2.0, and the names match.
    /// </summary>
    protected bool VersionIsUsed()
    {
        if (MainViewModel.Instance.CAEXDocument == null)
        {
            return false;
        }

        var links = new List<(string link, ISignedLibraryVersion version)>();
        var usedLibraries = new List<ISignedLibraryVersion>();
        if (SelectedServer.LibraryCatalog != null)
        {
            foreach (var libType in SelectedServer.LibraryCatalog.LibraryTypes)
            {
                foreach (var lib in libType.Libraries)
                {
                    foreach (var version in lib.Versions)
                    {
                        var downloadLinks = version.AllDownloadLinks;
                        // Each entry is a (link, version) tuple, so when nothing matches,
                        // FirstOrDefault yields a default tuple whose link is null; that is what
                        // the next check tests.
                        var usedLink = downloadLinks.FirstOrDefault(l =>
                        MainViewModel.Instance.CAEXDocument.CAEXFile.ExternalReference.Any(e => e.PathAreEqual(l.link)));
                        if (usedLink.link != null)
                        {
                            // When editing an existing reference, its own path is not counted as a
                            // conflicting link.
                            if (ExternalReferenceType.PathAreEqual(usedLink.link, Path) && ExternalReference != null)
                            {
                                continue;
                            }
                            links.Add(usedLink);
                        }
                        var actualLink = downloadLinks.FirstOrDefault(l => ExternalReferenceType.PathAreEqual(l.link, Path)).version;
                        if (actualLink != null)
                        {
                            usedLibraries.Add(actualLink);
                        }
                    }
                }
            }

            // Library names are compared rather than versions, so any pairing of a referenced
            // version with the chosen version of the same library counts as a conflict.
            foreach (var usedLink in links)
            {
                if (usedLibraries.FirstOrDefault(s => s.LibraryName() == usedLink.version.LibraryName()) != null)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public string Error => "";

    public string Alias
    {
        get => _alias;
        set => Set(ref _alias, value, nameof(Alias));
    }

    public string Path
    {
        get => _path;
        set
        {
            // In File mode a non-empty path is made absolute with GetFullPath, resolving relative
            // input against the current directory. Other modes keep the text as entered.
            if (Mode == "File" && !string.IsNullOrEmpty(value))
            {
                value = System.IO.Path.GetFullPath(value);
            }

            Set(ref _path, value, nameof(Path));
        }
    }

    /// <summary>
    /// A new command instance is built on every read of this property.
    /// </summary>
    public RelayCommand<object> SelectFileCommand => new(SelectFileCommandExecute);

    public string Mode { get; internal set; }
    public string Title => Mode switch
    {
        "AML" => "Reference from AutomationML",
        "File" => "Reference from file",
        "Server" => "Reference from server",
        "Split" => "Save Split parts to file",
        "Version" => "External reference in old version",
        _ => "",
    };

    /// <summary>
    /// OK is enabled only when the inputs pass validation and the base class also allows it.
    /// </summary>
    protected override bool OkCommandCanExecute(object parameter)
    {
        return IsValid && base.OkCommandCanExecute(parameter);
    }

    /// <summary>
    /// Split mode opens a save dialog and File mode an open dialog. In other modes result stays
    /// null and nothing happens. A confirmed file name goes through the Path setter, so File mode
    /// normalizes it.
    /// </summary>
    private void SelectFileCommandExecute(object arg)
    {
        bool? result = null;

        FileDialog sfd = null;
        if (Mode == "Split")
        {
            sfd = new SaveFileDialog()
            {
                DefaultExt = "aml",
                Filter = "AML Files (*.aml)|*.aml",
                Title = Title,
            };

            result = sfd.ShowDialog();
        }
        else if (Mode == "File")
        {
            sfd = new OpenFileDialog()
            {
                DefaultExt = "aml",
                Filter = "AML Files (*.aml)|*.aml",
                Title = Title,
            };

            result = sfd.ShowDialog();
        }

        if (result.HasValue && result.Value)
        {
            Path = sfd.FileName;
        }
    }
}
