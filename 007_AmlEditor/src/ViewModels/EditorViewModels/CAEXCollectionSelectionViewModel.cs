/*
 * Holds a list of selectable CAEX item view-models and keeps three tri-state master switches
 * (select, merge, transform) in step with the items in both directions. Setting a master to true
 * or false pushes that value to the items through the Change methods. A change on a single item
 * reaches CAEXPropertyChanged, which sets the master to true, false, or null for a mix. The
 * _silent flag is raised around every bulk write, so those item changes do not feed back into the
 * masters.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Aml.Editor.MVVMBase;
using Aml.Editor.ViewModels.CAEXEditors;

namespace Aml.Editor.ViewModels.EditorViewModels;

public class CAEXCollectionSelectionViewModel<T> : ViewModelBase, IImportLibraries where T : CAEXObjectSelectionViewModel
{
    /// <summary>
    /// The item takes the current SelectAll value, with the mixed (null) state counting as
    /// unselected. That write is silenced and the listener is attached afterwards, so adding an
    /// item never recalculates SelectAll.
    /// </summary>
    public void AddCaexItem(T caexItem)
    {
        CAEXObjectCollection.Add(caexItem);
        HasItems = true;
        _silent = true;
        caexItem.IsSelected = SelectAll.GetValueOrDefault();
        _silent = false;
        // An empty property name subscribes to all of the item's property changes through the WPF
        // weak event manager.
        PropertyChangedEventManager.AddHandler(caexItem, CAEXPropertyChanged, String.Empty);
    }

    /// <summary>
    /// Example: with three items, two selected and the third now selected too, every item is
    /// selected and SelectAll becomes true. Deselecting one then gives neither all nor none, so
    /// SelectAll becomes null, and its setter skips ChangeSelection for null.
    /// </summary>
    private void CAEXPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (!_silent && e.PropertyName == "IsSelected")
        {
            if (CAEXObjectCollection.All(a => a.IsSelected))
                SelectAll = true;
            else if (CAEXObjectCollection.All(a => !a.IsSelected))
                SelectAll = false;
            else
                SelectAll = null;
        }
        if (!_silent && e.PropertyName == "Merge")
        {
            if (CAEXObjectCollection.All(a => a.Merge))
                MergeAll = true;
            else if (CAEXObjectCollection.All(a => !a.Merge))
                MergeAll = false;
            else
                MergeAll = null;
        }
        if (!_silent && e.PropertyName == "Transform")
        {
            if (CAEXObjectCollection.All(a => a.Transform))
                TransformAll = true;
            else if (CAEXObjectCollection.All(a => !a.Transform))
                TransformAll = false;
            else
                TransformAll = null;
        }

        // This runs for every item property change, silenced or not, so SelectedName follows the
        // item that changed last. A sender that is not a T clears it.
        SelectedName = (sender as T)?.Name;
    }

    public CAEXCollectionSelectionViewModel() : this(Enumerable.Empty<T>())
    {
    }

    private void CAEXObjectCollection_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        RaisePropertyChanged("HasDependencies");
        RaisePropertyChanged("NeedsSchemaTransformation");
    }

    private readonly System.Windows.Data.CollectionViewSource _caexObjectsCollection = new();
    private bool _hasItems;
    private bool? _mergeAll;
    private bool? _selectAll;
    private string? _selectedName;
    private bool? _transformAll;
    private bool _silent;

    public CAEXCollectionSelectionViewModel(IEnumerable<T> initialCollection)
    {
        CAEXObjectCollection = new ObservableCollection<T>(initialCollection);
        HasItems = CAEXObjectCollection.Any();
        _caexObjectsCollection.Source = CAEXObjectCollection;
        _silent = false;
        // The backing fields start as null, so these assignments pass the equality guard and run
        // ChangeSelection(false) and ChangeMerge(false), clearing selection and merge on the
        // initial items. TransformAll is left null.
        SelectAll = false;
        MergeAll = false;
        foreach (var caexItem in CAEXObjectCollection)
            PropertyChangedEventManager.AddHandler(caexItem, CAEXPropertyChanged, String.Empty);
        CAEXObjectCollection.CollectionChanged += CAEXObjectCollection_CollectionChanged;
    }

    public System.ComponentModel.ICollectionView CaexCollection => _caexObjectsCollection.View;

    public ObservableCollection<T> CAEXObjectCollection { get; }

    public bool HasDependencies => CAEXObjectCollection.Any(c => c.HasDependencies);

    public bool ImportFromAML { get; set; }

    public bool HasItems
    {
        get => _hasItems;
        set
        {
            Set(ref _hasItems, value);
        }
    }

    public bool? MergeAll
    {
        get => _mergeAll;
        set
        {
            // All three masters follow this pattern: an unchanged value is ignored, null is stored
            // and announced without touching the items, and true or false is pushed to the items
            // before the notification.
            if (_mergeAll == value)
                return;
            _mergeAll = value;
            if( _mergeAll.HasValue )
                ChangeMerge(_mergeAll.Value);
            RaisePropertyChanged("MergeAll");
        }
    }

    public bool NeedsSchemaTransformation => CAEXObjectCollection.Any(c => c.NeedsSchemaTransformation);

    public bool? SelectAll
    {
        get => _selectAll;
        set
        {
            if (_selectAll == value)
                return;
            _selectAll = value;
            if (_selectAll.HasValue)
                ChangeSelection(_selectAll.Value);
            RaisePropertyChanged("SelectAll");
        }
    }

    public string? SelectedName
    {
        get => _selectedName;
        set
        {
            Set(ref _selectedName, value);
        }
    }

    public bool? TransformAll
    {
        get => _transformAll;
        set
        {
            if (_transformAll == value)
                return;
            _transformAll = value;
            if (_transformAll.HasValue)
                ChangeTransform(_transformAll.Value);
            RaisePropertyChanged("TransformAll");
        }
    }

    internal void ChangeMerge(bool mergeState)
    {
        _silent = true;
        // ToList takes a snapshot before filtering. Only items with dependencies change: role
        // class items always, and others only when at least one dependency has a null or empty
        // "Reference" value.
        foreach (var caexItem in CAEXObjectCollection.ToList().Where(caexItem => caexItem.HasDependencies ))
        {
            if (caexItem is RoleClassElementSelectionViewModel)
            {
                caexItem.Merge = mergeState;
            }
            else if (caexItem.Dependencies.Any( d => string.IsNullOrEmpty( d [ "Reference"] ) ) )
                caexItem.Merge = mergeState;
        }
        _silent = false;
    }

    internal void ChangeSelection(bool selectionState)
    {
        // Raised after the items change, so any listener reading these values sees the new
        // selection.
        _silent = true;
        foreach (var caexItem in CAEXObjectCollection)
        {
            caexItem.IsSelected = selectionState;
        }
        _silent = false;
        RaisePropertyChanged("NeedsSchemaTransformation");
        RaisePropertyChanged("HasDependencies");
    }

    internal void ChangeTransform(bool transState)
    {
        _silent = true;
        // Only items needing a schema transformation are switched, so TransformAll can stay true
        // while other items keep Transform false.
        foreach( var caexItem in CAEXObjectCollection.ToList().Where( caexItem => caexItem.NeedsSchemaTransformation ) )
            caexItem.Transform = transState;
        _silent = false;
    }
}
