/*
 * Node of the class catalogue tree. One object can be a containment child in SubClasses and an
 * inheritance node via DerivedClasses and BaseClass. The root entry of a class name also holds all
 * versions in AllClassVersions. ClassVersions is the default view over that list, filtered through
 * the owning tree's RecentVersionOnly flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using Aml.Editor.MVVMBase;
using Aml.Engine.Resources.Catalogue;

namespace Aml.Editor.ViewModels.Dialogs.ClassCatalog
{
    public class ClassViewModel : ViewModelBase
    {
        private readonly ClassTreeViewModel _tree;

        public ObservableCollection<ClassViewModel> SubClasses { get; set; } = new();
        public ObservableCollection<ClassViewModel> DerivedClasses { get; set; } = new();
        public List<ClassViewModel> AllClassVersions { get; internal set; } = new();

        public ClassViewModel(ClassTreeViewModel tree)
        {
            _tree = tree;
            ClassVersions.Filter = FilterClassVersions;
        }

        private bool FilterClassVersions(object obj)
        {
            // Non-class objects are hidden; with the tree's flag off every version passes,
            // otherwise only the one marked newest.
            return obj is ClassViewModel library ? !_tree.RecentVersionOnly || library.IsRecentVersion : false;
        }

        internal void RefreshClassVersions()
        {
            // Reattaches the filter if it was cleared, then refreshes and notifies bindings.
            if (ClassVersions.Filter == null)
                ClassVersions.Filter = FilterClassVersions;
            ClassVersions.Refresh();
            RaisePropertyChanged(nameof(ClassVersions));
        }

        public string Name { get; set; }
        public string Version { get; set; }
        public string Source { get; set; }
        public string Detail { get; set; }
        public bool Extern { get; set; }
        internal string CAEXPath { get; set; }
        public bool IsRecentVersion { get; set; }
        internal LibraryViewModel Library { get; set; }
        internal ClassViewModel BaseClass { get; set; }
        public string LibraryName => Library?.Name;
        /// <summary>
        /// GetDefaultView returns the same view for the same list, so the filter set in the
        /// constructor persists.
        /// </summary>
        public CollectionView ClassVersions => CollectionViewSource.GetDefaultView(AllClassVersions) as CollectionView;
        internal ClassRepositoryItem Item { get; set; }
        public string ID { get; internal set; }
    }
}
