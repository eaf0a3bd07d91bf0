using Aml.Editor.Plugin.Contracts.Commanding;
using Aml.Editor.ViewModels.Dialogs;
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Engine.CAEX;
using Aml.Engine.Resources.Catalogue;
using Aml.Engine.Resources.Files;
using Aml.Engine.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Input;

namespace Aml.Editor.ViewModels.CAEXEditors
{
    /// <summary>
    /// Dialog that groups the libraries of the open document by GroupName and moves each group
    /// chosen by the user into its own file through the split service.
    /// </summary>
    public class OutsourceLibraryViewModel : DialogViewModel
    {
        // the collection that is currently selected
        private LibraryOutsourceViewModel _selectedCollection;

        private LibraryDependencyGraph _libDependency;
        private SimpleCommand<object> _splitCommand;
        private SplitDialogViewModel _splitDialog;
        private bool _includeIHs;
        /// <summary>
        /// One split dialog per collection, kept in collection order so that entry i belongs to
        /// collection id i + 1.
        /// </summary>
        private List<SplitDialogViewModel> _collectionsToSplit = new List<SplitDialogViewModel>();

        public OutsourceLibraryViewModel()
        {
            int collection = 0; // this will be the next collection-id
            _libDependency = new LibraryDependencyGraph(MainViewModel.Instance.CAEXDocument.CAEXFile);
            // create dependency graph
            _libDependency.AnalyzeDependencies();
            // Libraries come in topological order with nulls dropped. Each gets a provisional id
            // from 1 upward, and GroupLibraries then replaces these ids.
            Libraries = _libDependency.TopologicalSort(true).Where(lib => lib != null).Select(l =>
            {
                var oVM = new LibraryOutsourceViewModel(this, l)
                {
                    Collection = ++collection,
                    CanMoveCollection = true,
                    CanMoveUp = true,
                    Index = collection - 1,

                };
                return oVM;
            }).ToList();
            // group the libraries and set the CanMove properties correctly
            GroupLibraries(Libraries);
            // the first collection can't be moved up anymore
            if (Libraries.Count > 0)
                Libraries[0].CanMoveCollection = false;
            // prepare the dialogs
            _collectionsToSplit.AddRange(
                Libraries.Select(l => new SplitDialogViewModel("outsource")
                { Mode = "Split" }));
            // Each dialog reports its changes so the IsMarked flags and the outsourced count stay
            // current.
            for (int i = 0; i < Libraries.Count; i++)
            {
                _collectionsToSplit[i].PropertyChanged += SplitDialogPropertyChanged;
            }
            // add property group description for this collection view
            PropertyGroupDescription groupDescription = new PropertyGroupDescription("GroupName");
            LibrariesCollection.GroupDescriptions.Add(groupDescription);
            // Instance hierarchies are hidden by default and only shown once
            // IncludeInstanceHierarchies is set.
            HasInstanceHierarchies = Libraries.Any(l => l.Library is InstanceHierarchyType);
            if (HasInstanceHierarchies)
            {
                IncludeInstanceHierarchies = false;
                LibrariesCollection.Filter = new Predicate<object>(FilterIHs);
            }
        }

        private bool FilterIHs(object obj)
        {
            // Only library view models can pass the filter.
            if (!(obj is LibraryOutsourceViewModel))
                return false;

            return IncludeInstanceHierarchies ? true : !(((LibraryOutsourceViewModel)obj).Library is InstanceHierarchyType);
        }

        

        /// <summary>
        /// True for including/filtering instance hierarchies in the list of libraries
        /// </summary>
        public bool IncludeInstanceHierarchies
        {
            get => _includeIHs;
            set
            {
                // The view is refreshed after every assignment so the filter picks up the new
                // value.
                Set(ref _includeIHs, value);
                LibrariesCollection.Refresh();
            }
        }

        /// <summary>
        /// Save the info whether or not this file has IHs
        /// </summary>
        public bool HasInstanceHierarchies { get; }

        public List<LibraryOutsourceViewModel> Libraries { get; set; }
        /// <summary>
        /// This is the default view of the Libraries list, so it shares the grouping and filter set
        /// in the constructor.
        /// </summary>
        public CollectionView LibrariesCollection => (CollectionView)CollectionViewSource.GetDefaultView(Libraries);

        /// <summary>
        /// Returns the number of collections that exist. Depends on the number of libraries that are interconnected.
        /// </summary>
        public int NumCollections => Libraries?.Any() == true ? Libraries.Max(i => i.Collection) : 0;

        /// <summary>
        /// Returns the current number of collections that will be outsourced
        /// </summary>
        public int OutNumCollections => _collectionsToSplit.Take(NumCollections).Count(l => l.IsValid);

        /// <summary>
        /// The <see cref="LibraryOutsourceViewModel"/> that is currently selected in the <see cref="Libraries"/> list
        /// which the user wants to outsource
        /// </summary>
        public LibraryOutsourceViewModel SelectedCollection
        {
            get => _selectedCollection;
            set
            {
                Set(ref _selectedCollection, value);
                if (_selectedCollection == null)
                {
                    SplitDialog = null;
                    return;
                }
                // Collection ids start at 1, so collection 3 uses dialog index 2.
                SplitDialog = _collectionsToSplit[_selectedCollection.Collection - 1];
                // Used Library-/File- names for this  
                var othersInCollection = _collectionsToSplit.Take(NumCollections).Except(new List<SplitDialogViewModel>() { SplitDialog });
                SplitDialog.UsedAliasNames = othersInCollection.Where(d => !string.IsNullOrEmpty(d.Alias)).Select(d => d.Alias).ToList();
                SplitDialog.UsedPaths = othersInCollection.Select(d => d.Path).ToList();
                // in the case it is an external reference, we should use an adequate name
                if (_selectedCollection.IsExternalReference)
                {
                    AMLFileMetaModel metModel = new AMLFileMetaModel(Path.GetFileName(_selectedCollection.GroupName), AMLFileContentType.SystemUnitClassLibrary);
                    // A default alias is built from the file name only when no alias has been set
                    // yet, so a user's alias is never overwritten.
                    SplitDialog.Alias ??= metModel.Producer + metModel.Domain + metModel.LibType;
                    SplitDialog.Path = _selectedCollection.GroupName;
                }
                RaisePropertyChanged(nameof(OutNumCollections));
            }
        }

        public ICommand SplitCommand => _splitCommand ?? (_splitCommand
            = new SimpleCommand<object>(SplitCommandCanExecute, SplitCommandExecute));
        public SplitDialogViewModel SplitDialog
        {
            get => _splitDialog;
            set => Set(ref _splitDialog, value);
        }

        /// <summary>
        /// This command can be commited if there exists at least one valid collection
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        protected bool SplitCommandCanExecute(object parameter)
        {
            // Outsourcing is blocked whenever saving is not allowed without a license.
            if (!MainViewModel.Instance.CanSaveWithoutLicense())
                return false;
            // check if there is at least one library marked to outsource
            return _collectionsToSplit.Take(NumCollections).Any(l => l.IsValid);
        }

        /// <summary>
        /// This command performs the actual outsourcing
        /// </summary>
        /// <param name="parameter"></param>
        protected void SplitCommandExecute(object parameter)
        {
            bool success = true;
            int referencesCAEXFile = 0;
            int referencesExternal = 0;
            int numCollections = NumCollections;
            // save all externally stored documents
            for (int i = 0; i < NumCollections; i++)
            {
                // only those marked
                if (_collectionsToSplit[i].IsValid)
                {
                    // set split-point for each library that will be attached to the master/base library
                    int externalReferenceAdded = 0;
                    int fileReferenceAdded = 0;

                    // Set all required SplitPoints
                    foreach (var loVMdl in Libraries.Where(l => l.Collection == i + 1 && l.Library is ISplitPoint))
                    {
                        // Instance hierarchies that are filtered out get no split point and stay
                        // in the document.
                        if (loVMdl.Library is InstanceHierarchyType && !IncludeInstanceHierarchies)
                            continue;
                        if (loVMdl.IsExternalReference)
                            externalReferenceAdded = 1;
                        else
                            fileReferenceAdded = 1;
                        MainViewModel.SplitService.SetSplitPoint(loVMdl.Library as ISplitPoint);
                    }
                    referencesExternal += externalReferenceAdded;
                    referencesCAEXFile += fileReferenceAdded;
                    // split the document at the set split points
                    var outsourceResult = MainViewModel.SplitService.Split(MainViewModel.Instance.CAEXDocument, _collectionsToSplit[i].Alias, _collectionsToSplit[i].Path);
                    // A null result ends the whole run at once. Earlier collections stay split,
                    // and the summary and reference cleanup are skipped.
                    if (outsourceResult is null)
                    {
                        success = false;
                        System.Windows.MessageBox.Show("An error has occurred during the split of " + _collectionsToSplit[i].Alias, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
                        return; // stop here
                    }

                    // remove from Libraries list
                    Libraries.RemoveAll(l => l.Collection == i + 1 && l.Library is ISplitPoint);
                }
            }

            // remove the dialogs of the collections that were split off completely (a split dialog
            // is no longer valid once its alias is in use); the spare dialogs after them stay
            _collectionsToSplit = _collectionsToSplit.Where((d, i) => i >= numCollections || Libraries.Any(l => l.Collection == i + 1)).ToList();
            // renumber the remaining collections so that id i + 1 matches dialog i again
            var remainingIds = Libraries.Select(l => l.Collection).Distinct().OrderBy(c => c).ToList();
            foreach (var library in Libraries)
                library.Collection = remainingIds.IndexOf(library.Collection) + 1;
            // refresh library dependency viewmodels
            LibrariesCollection.Refresh();
            // summary
            if (success)
            {
                StringBuilder sb = new();
                sb.AppendLine($"{referencesExternal} external references to external documents added.");
                sb.AppendLine($"{referencesCAEXFile} external references to locally stored documents added.");
                System.Windows.MessageBox.Show(sb.ToString(), "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);

                // remove all "external references" in the master/base library
                ClearUnusedExternalReferences();
            }
            // Clearing the selection also clears SplitDialog.
            SelectedCollection = null;
        }

        /// <summary>
        /// Removes all "ExternalReferenceType" elements from the <see cref="ExternalReferenceType"/> collection
        /// that do not have a <see cref="CAEXBasicObject.RefBaseObject(string)"/> anymore
        /// </summary>
        private void ClearUnusedExternalReferences()
        {
            // first lookup all external references
            var references = MainViewModel.LookupService
                .AllElementsWithAliasReference(MainViewModel.Instance.CAEXDocument.CAEXFile, "");
            // second iterate over all external references and remove unused ones
            foreach (ExternalReferenceType extRef in MainViewModel.Instance.CAEXDocument.CAEXFile.ExternalReference.ToList())
            {
                // An external reference is removed when no element refers to its alias.
                if (!references.Any(a => a.Key == extRef.Alias))
                {
                    extRef.Remove(false);
                }
            }
        }

        /// <summary>
        /// Sets the <see cref="LibraryOutsourceViewModel.CanMoveCollection"/> flag to false for each
        /// first element of a group with the same name. Additionally, sets the <see cref="LibraryOutsourceViewModel.Collection"/>
        /// id for each group.
        /// </summary>
        /// <param name="libraries"></param>
        private void GroupLibraries(List<LibraryOutsourceViewModel> libraries)
        {
            // Catalog versions are attached only when a library catalog is configured.
            var catalog = AMLLibraryServerConfiguration.LibraryCatalog;
            if (catalog is not null)
            {
                foreach (var library in libraries)
                {
                    PublicLibraryCatalog.LibraryVersion libVersion
                            = catalog.GetPublishedLibraryVersion(library.Library.Name, library.Library.Version, library.Library.TagName, library.Library.CAEXDocument.SchemaVersionString);
                    library.LibraryVersion = libVersion;
                }
            }
            int collection = 1;
            // Every distinct GroupName becomes one collection, numbered from 1 in first-seen
            // order. For example, the groups A, A, B, A get ids 1, 1, 2, 1.
            foreach (var collectionGroup in libraries.GroupBy(l => l.GroupName))
            {
                // The first library of each group cannot move to another collection.
                collectionGroup.First().CanMoveCollection = false;
                foreach (var coll in collectionGroup)
                {
                    coll.Collection = collection;
                    coll.CanMoveUp = false;
                }
                collection++;
            }
        }

        protected override void CloseCommandExecute(object parameter)
        {
            base.CloseCommandExecute(parameter);
            // The result is OK even when nothing was outsourced.
            Result = DialogResult.OK;
        }

        private void SplitDialogPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // whenever any of the dialog viewmodels recieves changes, the properties of the corresponding
            // library-viewmodels must be invalidated.
            var groupedLibraries = Libraries.GroupBy(l => l.GroupName).ToList();
            for (int i = 0; i < NumCollections; i++)
            {
                foreach (var library in groupedLibraries[i])
                {
                    // Every library in a group shares the valid state of its dialog.
                    library.IsMarked = _collectionsToSplit[i].IsValid;
                }
            }
            RaisePropertyChanged(nameof(OutNumCollections));
        }
    }
}
