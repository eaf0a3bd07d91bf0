// Stand-in for the Infragistics WPF data grid library (plain stand-in): the arguments of the grid events.
using System.Windows;

namespace Infragistics.Windows.DataPresenter.Events
{
    public abstract class RecordEventArgs : RoutedEventArgs
    {
        protected RecordEventArgs(RoutedEvent routedEvent, object source, Record record) : base(routedEvent, source)
        {
            Record = record;
        }

        public Record Record { get; }
    }

    /// <summary>Raised for each record the grid makes; ReInitialize is true for a record it made before.</summary>
    public class InitializeRecordEventArgs : RecordEventArgs
    {
        public InitializeRecordEventArgs(RoutedEvent routedEvent, object source, Record record, bool reInitialize)
            : base(routedEvent, source, record)
        {
            ReInitialize = reInitialize;
        }

        public bool ReInitialize { get; }
    }

    public class RecordActivatingEventArgs : RecordEventArgs
    {
        public RecordActivatingEventArgs(RoutedEvent routedEvent, object source, Record record) : base(routedEvent, source, record)
        {
        }

        public bool Cancel { get; set; }
    }

    public class RecordExpandedEventArgs : RecordEventArgs
    {
        public RecordExpandedEventArgs(RoutedEvent routedEvent, object source, Record record) : base(routedEvent, source, record)
        {
        }
    }

    public class RecordCollapsedEventArgs : RecordEventArgs
    {
        public RecordCollapsedEventArgs(RoutedEvent routedEvent, object source, Record record) : base(routedEvent, source, record)
        {
        }
    }

    public class CellActivatedEventArgs : RoutedEventArgs
    {
        public CellActivatedEventArgs(RoutedEvent routedEvent, object source, Cell cell) : base(routedEvent, source)
        {
            Cell = cell;
        }

        public Cell Cell { get; }
    }

    /// <summary>Raised before records are deleted; DisplayPromptMessage asks the user to confirm.</summary>
    public class RecordsDeletingEventArgs : RoutedEventArgs
    {
        public bool DisplayPromptMessage { get; set; } = true;
    }

    public class SelectedItemsChangedEventArgs : RoutedEventArgs
    {
        public SelectedItemsChangedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }
    }
}
