// Stand-in for the Infragistics WPF data grid library (plain stand-in): the data grid and the tree grid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>
    /// Shows its items as records: one <see cref="DataRecord"/> for each item, with a cell for each property of the
    /// item. It raises the record and cell events the views handle.
    /// The records are the rows of a <see cref="DataGrid"/> with a column for each shown property of the first item
    /// that lists no items (check boxes for a bool of the item's class), edited as the user types or ticks. The current
    /// cell is the <see cref="ActiveCell"/>, the selected row's item the <see cref="SelectedDataItem"/>; Delete raises
    /// RecordsDeleting, then takes the selected items out of their collections. A tree grid shows the records of an
    /// expanded record's children (the items of its properties that list items of its kind) below it; the expander in
    /// the row header opens and closes them.
    /// </summary>
    public class DataPresenterBase : ItemsControl
    {
        public static readonly RoutedEvent InitializeRecordEvent = Register<InitializeRecordEventArgs>(nameof(InitializeRecord));
        public static readonly RoutedEvent RecordActivatingEvent = Register<RecordActivatingEventArgs>(nameof(RecordActivating));
        public static readonly RoutedEvent CellActivatedEvent = Register<CellActivatedEventArgs>(nameof(CellActivated));
        public static readonly RoutedEvent RecordsDeletingEvent = Register<RecordsDeletingEventArgs>(nameof(RecordsDeleting));
        public static readonly RoutedEvent RecordExpandedEvent = Register<RecordExpandedEventArgs>(nameof(RecordExpanded));
        public static readonly RoutedEvent RecordCollapsedEvent = Register<RecordCollapsedEventArgs>(nameof(RecordCollapsed));
        public static readonly RoutedEvent SelectedItemsChangedEvent = Register<SelectedItemsChangedEventArgs>(nameof(SelectedItemsChanged));

        public static readonly DependencyProperty SelectedDataItemProperty =
            DependencyProperty.Register(nameof(SelectedDataItem), typeof(object), typeof(DataPresenterBase),
                new PropertyMetadata(null, (d, e) => ((DataPresenterBase)d).OnSelectedDataItemChanged(e.NewValue)));

        /// <summary>
        /// The data shown, one record for each item: the items of the control.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register(nameof(DataSource), typeof(System.Collections.IEnumerable), typeof(DataPresenterBase),
                new PropertyMetadata(null, (d, e) => ((DataPresenterBase)d).ItemsSource = (System.Collections.IEnumerable)e.NewValue));

        public System.Collections.IEnumerable DataSource
        {
            get => (System.Collections.IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        private readonly List<Record> _records = new();
        private readonly ObservableCollection<Record> _rows = new();
        private readonly DataGrid _grid = new() { AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false, CanUserSortColumns = false };
        private Record _activeRecord;
        private Cell _activeCell;

        public DataPresenterBase()
        {
            _grid.ItemsSource = _rows;
            _grid.LoadingRow += (_, e) => e.Row.Header = RowHeader((Record)e.Row.Item);
            _grid.BeginningEdit += (_, e) => e.Cancel = e.Row.Item is not DataRecord record
                || TypeDescriptor.GetProperties(record.DataItem)[e.Column.SortMemberPath]?.IsReadOnly != false
                || record.Cells.FirstOrDefault(c => c.Field.Name == e.Column.SortMemberPath)?.IsEnabled == false;
            _grid.CurrentCellChanged += (_, _) => ActiveCell = (_grid.CurrentCell.Item as DataRecord)?.Cells
                .FirstOrDefault(c => c.Field.Name == _grid.CurrentCell.Column?.SortMemberPath);
            _grid.SelectionChanged += (_, e) =>
            {
                SelectedDataItem = (_grid.SelectedItem as Record)?.DataItem;
                e.Handled = true;
            };
            // The grid takes Delete for its own delete command (which cannot run here) before its KeyDown handlers.
            _grid.PreviewKeyDown += (_, e) =>
            {
                if (e.Key == Key.Delete && e.OriginalSource is DataGridCell { IsEditing: false })
                {
                    DeleteSelectedRecords();
                }
            };

            var host = new FrameworkElementFactory(typeof(ContentPresenter));
            host.SetBinding(ContentPresenter.ContentProperty, new Binding { Source = _grid });
            Template = new ControlTemplate(typeof(DataPresenterBase)) { VisualTree = host };
        }

        public event EventHandler<InitializeRecordEventArgs> InitializeRecord
        {
            add => AddHandler(InitializeRecordEvent, value);
            remove => RemoveHandler(InitializeRecordEvent, value);
        }

        public event EventHandler<RecordActivatingEventArgs> RecordActivating
        {
            add => AddHandler(RecordActivatingEvent, value);
            remove => RemoveHandler(RecordActivatingEvent, value);
        }

        public event EventHandler<CellActivatedEventArgs> CellActivated
        {
            add => AddHandler(CellActivatedEvent, value);
            remove => RemoveHandler(CellActivatedEvent, value);
        }

        public event EventHandler<RecordsDeletingEventArgs> RecordsDeleting
        {
            add => AddHandler(RecordsDeletingEvent, value);
            remove => RemoveHandler(RecordsDeletingEvent, value);
        }

        public event EventHandler<RecordExpandedEventArgs> RecordExpanded
        {
            add => AddHandler(RecordExpandedEvent, value);
            remove => RemoveHandler(RecordExpandedEvent, value);
        }

        public event EventHandler<RecordCollapsedEventArgs> RecordCollapsed
        {
            add => AddHandler(RecordCollapsedEvent, value);
            remove => RemoveHandler(RecordCollapsedEvent, value);
        }

        public event EventHandler<SelectedItemsChangedEventArgs> SelectedItemsChanged
        {
            add => AddHandler(SelectedItemsChangedEvent, value);
            remove => RemoveHandler(SelectedItemsChangedEvent, value);
        }

        /// <summary>The top-level records, one for each item, in item order.</summary>
        public IReadOnlyList<Record> Records => _records;

        public object SelectedDataItem
        {
            get => GetValue(SelectedDataItemProperty);
            set => SetValue(SelectedDataItemProperty, value);
        }

        /// <summary>The record being worked on; setting it raises RecordActivating, which may cancel the change.</summary>
        public Record ActiveRecord
        {
            get => _activeRecord;
            set
            {
                if (ReferenceEquals(_activeRecord, value))
                {
                    return;
                }

                if (value != null)
                {
                    var args = new RecordActivatingEventArgs(RecordActivatingEvent, this, value);
                    RaiseEvent(args);
                    if (args.Cancel)
                    {
                        return;
                    }
                }

                _activeRecord = value;
                if (_activeCell != null && !ReferenceEquals(_activeCell.Record, value))
                {
                    _activeCell = null;
                }
            }
        }

        /// <summary>The cell being worked on; setting it activates its record and raises CellActivated.</summary>
        public Cell ActiveCell
        {
            get => _activeCell;
            set
            {
                if (value != null)
                {
                    ActiveRecord = value.Record;
                    if (!ReferenceEquals(_activeRecord, value.Record))
                    {
                        return;
                    }
                }

                _activeCell = value;
                if (value != null)
                {
                    RaiseEvent(new CellActivatedEventArgs(CellActivatedEvent, this, value));
                }
            }
        }

        /// <summary>Scrolls the grid to the record's row.</summary>
        public void BringRecordIntoView(Record record)
        {
            if (_rows.Contains(record))
            {
                _grid.ScrollIntoView(record);
            }
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            var old = new Dictionary<object, Record>();
            foreach (Record record in _records)
            {
                old.TryAdd(record.DataItem ?? record, record);
            }

            _records.Clear();
            foreach (object item in Items)
            {
                Record record = null;
                bool known = item != null && old.TryGetValue(item, out record);
                record ??= new DataRecord(this, item);
                _records.Add(record);
                RaiseEvent(new InitializeRecordEventArgs(InitializeRecordEvent, this, record, known));
            }

            if (_activeRecord != null && !_records.Contains(_activeRecord))
            {
                _activeRecord = null;
                _activeCell = null;
            }

            ShowRecords();
        }

        internal void OnExpansionChanged(Record record)
        {
            RaiseEvent(record.IsExpanded
                ? new RecordExpandedEventArgs(RecordExpandedEvent, this, record)
                : new RecordCollapsedEventArgs(RecordCollapsedEvent, this, record));
            ShowChildren(record);
        }

        /// <summary>Selects the row of the item where the grid shows it (none for no item).</summary>
        private void OnSelectedDataItemChanged(object item)
        {
            Record row = _rows.FirstOrDefault(r => item != null && Equals(r.DataItem, item));
            if (row != null || item == null)
            {
                _grid.SelectedItem = row;
            }

            RaiseEvent(new SelectedItemsChangedEventArgs(SelectedItemsChangedEvent, this));
        }

        /// <summary>Makes the columns for the first record's item (unless the grid has them) and a row for each record.</summary>
        private void ShowRecords()
        {
            object first = _records.FirstOrDefault()?.DataItem;
            List<PropertyDescriptor> properties = DataRecord.Properties(first)
                .Where(p => p.PropertyType == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(p.PropertyType))
                .ToList();
            if (first != null && !properties.Select(p => p.Name).SequenceEqual(_grid.Columns.Select(c => c.SortMemberPath)))
            {
                _grid.Columns.Clear();
                foreach (PropertyDescriptor property in properties)
                {
                    DataGridBoundColumn column = TypeDescriptor.GetProperties(first.GetType())[property.Name]?.PropertyType == typeof(bool)
                        ? new DataGridCheckBoxColumn()
                        : new DataGridTextColumn();
                    column.Header = string.IsNullOrEmpty(property.DisplayName) ? property.Name : property.DisplayName;
                    column.SortMemberPath = property.Name;
                    column.Binding = new Binding(nameof(Record.DataItem) + "." + property.Name) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
                    _grid.Columns.Add(column);
                }
            }

            _rows.Clear();
            foreach (Record record in _records)
            {
                _rows.Add(record);
                Descendants(record).ForEach(_rows.Add);
            }
        }

        /// <summary>Shows the rows of the record's descendants below its row while it is expanded, and none while not.</summary>
        private void ShowChildren(Record record)
        {
            int index = _rows.IndexOf(record);
            if (index < 0)
            {
                return;
            }

            while (index + 1 < _rows.Count && _rows[index + 1].Level > record.Level)
            {
                _rows.RemoveAt(index + 1);
            }

            foreach (Record descendant in Descendants(record))
            {
                _rows.Insert(++index, descendant);
            }
        }

        /// <summary>
        /// The records shown below an expanded record, each child followed by its own: new records of the child items,
        /// initialized as they are made. The grid follows changes of the child collections.
        /// </summary>
        private List<Record> Descendants(Record record)
        {
            var result = new List<Record>();
            if (!record.IsExpanded)
            {
                return result;
            }

            foreach (IEnumerable children in ChildCollections(record.DataItem))
            {
                if (children is INotifyCollectionChanged observable)
                {
                    observable.CollectionChanged -= OnChildrenChanged;
                    observable.CollectionChanged += OnChildrenChanged;
                }

                foreach (object item in children.Cast<object>().ToList())
                {
                    var child = new DataRecord(this, item) { Level = record.Level + 1, Owner = children };
                    RaiseEvent(new InitializeRecordEventArgs(InitializeRecordEvent, this, child, false));
                    result.Add(child);
                    result.AddRange(Descendants(child));
                }
            }

            return result;
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (Record record in _rows.Where(r => r.IsExpanded && ChildCollections(r.DataItem).Any(c => ReferenceEquals(c, sender))).ToList())
            {
                ShowChildren(record);
            }
        }

        /// <summary>
        /// A tree grid's collections of an item's children: the values of the item's public properties that list
        /// items of its kind (none in a data grid).
        /// </summary>
        private IEnumerable<IEnumerable> ChildCollections(object item) => this is not XamTreeGrid || item == null
            ? Enumerable.Empty<IEnumerable>()
            : item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && p.PropertyType.GetInterfaces().Append(p.PropertyType)
                    .Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>) && i.GetGenericArguments()[0].IsInstanceOfType(item)))
                .Select(p => p.GetValue(item) as IEnumerable)
                .Where(c => c != null);

        /// <summary>The row header of a record: an expander, indented by the record's depth, shown where it has children.</summary>
        private Expander RowHeader(Record record)
        {
            var expander = new Expander
            {
                IsExpanded = record.IsExpanded,
                Margin = new Thickness(record.Level * 16, 0, 0, 0),
                Visibility = ChildCollections(record.DataItem).Any(c => c.Cast<object>().Any()) ? Visibility.Visible : Visibility.Hidden,
            };
            expander.Expanded += (_, e) =>
            {
                record.IsExpanded = true;
                e.Handled = true;
            };
            expander.Collapsed += (_, e) =>
            {
                record.IsExpanded = false;
                e.Handled = true;
            };
            return expander;
        }

        /// <summary>
        /// Raises RecordsDeleting and, unless it asks and the user declines, takes the items of the selected rows out of
        /// the collections that hold them (the grid's items for top-level records).
        /// </summary>
        private void DeleteSelectedRecords()
        {
            var args = new RecordsDeletingEventArgs { RoutedEvent = RecordsDeletingEvent, Source = this };
            RaiseEvent(args);
            if (args.DisplayPromptMessage
                && MessageBox.Show("Delete the selected records?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            var items = (IEditableCollectionView)Items;
            foreach (Record record in _grid.SelectedItems.Cast<Record>().ToList())
            {
                if (record.Owner is IList { IsReadOnly: false, IsFixedSize: false } children)
                {
                    children.Remove(record.DataItem);
                }
                else if (record.Owner == null && items.CanRemove)
                {
                    items.Remove(record.DataItem);
                }
            }
        }

        private static RoutedEvent Register<TArgs>(string name) =>
            EventManager.RegisterRoutedEvent(name, RoutingStrategy.Direct, typeof(EventHandler<TArgs>), typeof(DataPresenterBase));
    }

    public class XamDataGrid : DataPresenterBase
    {
    }

    public class XamTreeGrid : DataPresenterBase
    {
    }
}
