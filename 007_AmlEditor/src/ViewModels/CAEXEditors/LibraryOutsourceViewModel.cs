/*
 * Represents one library row in the outsourcing list owned by an OutsourceLibraryViewModel, whose
 * shared Libraries list lets each row renumber its neighbours. Setting LibraryVersion from the
 * public catalog decides whether the library already comes from the library server and which group
 * it is shown under. The move command shifts this row and every row after it between collections.
 * It then renames the groups of rows not on the server and tells the owner to refresh its counts
 * and grouped view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.MVVMBase;
using Aml.Engine.CAEX;
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Engine.Resources.Catalogue;

namespace Aml.Editor.ViewModels.CAEXEditors;

public class LibraryOutsourceViewModel : ViewModelBase
{
    /// <summary>
    /// Initial group label, kept until LibraryVersion or the move command replaces it.
    /// </summary>
    private string _groupName = "non-published libraries";
    private CAEXObject _caexLibrary;
    private OutsourceLibraryViewModel _outsourceLibraryViewModel;
    private bool _canMoveCollection;
    private bool _canMoveUp;
    /// <summary>
    /// Collection number: rows with the same number belong together, and the move command raises or
    /// lowers it by one.
    /// </summary>
    private int _collection;
    private RelayCommand<object> _moveCollectionCmd;
    private bool _isMarked;
    private PublicLibraryCatalog.LibraryVersion _libraryVersion;

    public LibraryOutsourceViewModel(OutsourceLibraryViewModel outsourceLibraryViewModel, CAEXObject caexLibrary)
    {
        _caexLibrary = caexLibrary;
        _outsourceLibraryViewModel = outsourceLibraryViewModel;
    }

    internal CAEXObject Library => _caexLibrary;
        
    public bool CanMoveCollection
    {
        get => _canMoveCollection;
        set => Set(ref _canMoveCollection, value);
    }

    public bool CanMoveUp
    {
        get => _canMoveUp;
        set => Set(ref _canMoveUp, value);
    }

    public bool IsMarked
    {
        get => _isMarked;
        set => Set(ref _isMarked, value);
    }
        
    public int Collection
    {
        get => _collection;
        set => Set(ref _collection, value);
    }
        
    /// <summary>
    /// E.g. Name "Pumps" and Version "2.0" give "Pumps v2.0".
    /// </summary>
    public string LibraryName => _caexLibrary.Name + " v" + _caexLibrary.Version;

    public ICommand MoveCollectionCmd => _moveCollectionCmd ?? (_moveCollectionCmd = new RelayCommand<object>(MoveCollectionCmdExecute, MoveCollectionCmdCanExecute));

    public string GroupName
    {
        get => _groupName;
        set => Set(ref _groupName, value);
    }

    /// <summary>
    /// Must equal this row's position in Libraries, since the move command renumbers only the
    /// entries after Index.
    /// </summary>
    public int Index { get; internal set; }

    public List<LibraryOutsourceViewModel> Libraries => _outsourceLibraryViewModel.Libraries;

    public PublicLibraryCatalog.LibraryVersion LibraryVersion
    {
        get => _libraryVersion;
        internal set
        {
            _libraryVersion = value;
            // With a null version the null-conditional leaves link without a value. With a version
            // but no matching link, FirstOrDefault yields a default tuple whose Item1 is null,
            // which the empty check below catches.
            var link = _libraryVersion?.AllDownloadLinks.FirstOrDefault(l => AMLLibraryServerConfiguration.IsFromLibraryServer(l.Item1, 0));
            IsExternalReference = link.HasValue && !string.IsNullOrEmpty(link.Value.Item1);
            // Rows not already on the library server fall back to their first other download link
            // for the group name. Rows on the server cannot be moved, which also disables
            // MoveCollectionCmd through its CanExecute.
            if (!IsExternalReference)
                link = _libraryVersion?.AllDownloadLinks.FirstOrDefault(l => !AMLLibraryServerConfiguration.IsFromLibraryServer(l.Item1, 0));
            else
                CanMoveCollection = false;
            GroupName = link.HasValue && !string.IsNullOrEmpty(link.Value.Item1) ? link.Value.Item1 : "not available from external sources";
        }
    }

    /// <summary>
    /// Without a catalog version PublishedVersion is null, so this is true whenever the library
    /// itself carries a version.
    /// </summary>
    public bool HasVersionConflict => CurrentVersion != PublishedVersion;
        
    public bool IsExternalReference { get; set; }

    public string CurrentVersion => Library.Version;

    public string PublishedVersion => LibraryVersion?.Version;

    public bool IsPublished => LibraryVersion != null;

    private bool MoveCollectionCmdCanExecute(object parameter)
    {
        return CanMoveCollection;
    }

    /// <summary>
    /// Toggles the row: one that has moved down moves back up, otherwise it moves down. E.g. with
    /// rows 0, 1 and 2 all in collection 0, executing on row 1 puts rows 1 and 2 into collection 1,
    /// and executing again returns both to 0.
    /// </summary>
    private void MoveCollectionCmdExecute(object parameter)
    {
        if (CanMoveUp)
        {
            Collection--;
            CanMoveUp = false;
            for (int i = Index + 1; i < Libraries.Count; i++)
            {
                Libraries[i].Collection = Libraries[i].Collection - 1;
            }
        }
        else
        {
            Collection++;
            CanMoveUp = true;
            for (int i = Index + 1; i < Libraries.Count; i++)
            {
                Libraries[i].Collection = Libraries[i].Collection + 1;
            }
        }

        // The first non-server row's collection keeps that row's group name, and every other
        // non-server collection is named after its number. In the example, rows 1 and 2 become
        // "Collection 1". Server rows keep their download-link group.
        var first = Libraries.FirstOrDefault(l => !l.IsExternalReference);

        if (first is null)
            return;

        var newCollection = first.Collection;
        var newCollectionName = first.GroupName;

        for (int i = 0; i < Libraries.Count; i++)
        {
            if (!Libraries[i].IsExternalReference)
            {
                if (Libraries[i].Collection != newCollection)
                    Libraries[i].GroupName = $"Collection {Libraries[i].Collection}";
                else
                    Libraries[i].GroupName = newCollectionName;
            }
        }

        // The owner's counts and grouped view do not follow row changes by themselves, so they are
        // raised and refreshed by hand after renumbering.
        _outsourceLibraryViewModel.RaisePropertyChanged("NumCollections");
        _outsourceLibraryViewModel.RaisePropertyChanged("OutNumCollections");
        _outsourceLibraryViewModel.LibrariesCollection.Refresh();
    }
}
