// Stand-in for the Infragistics WPF data grid library (plain stand-in): the data grid and the tree grid.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>
    /// Shows its items as records: one <see cref="DataRecord"/> for each item, with a cell for each property of the
    /// item. It raises the record and cell events the views handle.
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
                new PropertyMetadata(null, (d, e) => ((DataPresenterBase)d).RaiseEvent(new SelectedItemsChangedEventArgs(SelectedItemsChangedEvent, d))));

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
        private Record _activeRecord;
        private Cell _activeCell;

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

        /// <summary>Scrolls the grid to the record; the grid itself is brought into view.</summary>
        public void BringRecordIntoView(Record record)
        {
            if (_records.Contains(record))
            {
                BringIntoView();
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
        }

        internal void OnExpansionChanged(Record record)
        {
            RaiseEvent(record.IsExpanded
                ? new RecordExpandedEventArgs(RecordExpandedEvent, this, record)
                : new RecordCollapsedEventArgs(RecordCollapsedEvent, this, record));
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
