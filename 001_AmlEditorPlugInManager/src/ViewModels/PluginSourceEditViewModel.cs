using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using Aml.Editor.Plugin.Contracts;
using Microsoft.Win32;

namespace Aml.Editor.PlugInManager.ViewModels;

/// <summary>
///     View-Model of the dialog that edits the list of plug-in sources. OK keeps the edited list.
/// </summary>
/// <seealso cref="DialogViewModel" />
public class PluginSourceEditViewModel : DialogViewModel
{
    private RelayCommand<object> _addCommand;
    private RelayCommand<object> _deleteCommand;
    private bool _isLoading;
    private PluginSourceViewModel _selectedSource;

    public PluginSourceEditViewModel(IEnumerable<PluginSourceViewModel> sources)
    {
        PluginSources = new ObservableCollection<PluginSourceViewModel>(sources);
        HasOkButton = true;
        HasCancelButton = true;
    }

    /// <summary>
    ///     Adds a folder that the user picks as a new source; the new source is then searched.
    /// </summary>
    public ICommand AddCommand => _addCommand ??= new RelayCommand<object>(AddCommandExecute, _ => !IsLoading);

    public ICommand DeleteCommand => _deleteCommand ??= new RelayCommand<object>(_ => PluginSources.Remove(SelectedSource), _ => SelectedSource != null);

    /// <summary>
    ///     True while a source is searched.
    /// </summary>
    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            Set(ref _isLoading, value, nameof(IsLoading));
            _addCommand?.RaiseCanExecuteChanged();
        }
    }

    public ObservableCollection<PluginSourceViewModel> PluginSources { get; }

    public PluginSourceViewModel SelectedSource
    {
        get => _selectedSource;
        set
        {
            Set(ref _selectedSource, value, nameof(SelectedSource));
            _deleteCommand?.RaiseCanExecuteChanged();
        }
    }

    private void AddCommandExecute(object parameter)
    {
        var dialog = new OpenFolderDialog { Title = "PlugIn source folder" };
        if (dialog.ShowDialog() != true) return;
        var source = new PluginSourceViewModel { Name = Path.GetFileName(dialog.FolderName), IsActive = true };
        PluginSources.Add(source);
        SelectedSource = source;
        source.SourceLocation = dialog.FolderName;
    }
}
