// Stand-in for the Infragistics WPF data grid library (plain stand-in): records, cells and fields of a grid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>A row of a grid.</summary>
    public abstract class Record
    {
        private bool _isExpanded;

        protected Record(DataPresenterBase presenter)
        {
            DataPresenter = presenter;
        }

        internal DataPresenterBase DataPresenter { get; }

        public abstract object DataItem { get; }

        /// <summary>How deep the record stands in a tree grid: 0 for a top-level record, 1 for its children.</summary>
        internal int Level { get; set; }

        /// <summary>The collection that holds a child record's item; null for a top-level record.</summary>
        internal IEnumerable Owner { get; set; }

        /// <summary>Setting it raises RecordExpanded or RecordCollapsed on the grid.</summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value)
                {
                    return;
                }

                _isExpanded = value;
                DataPresenter?.OnExpansionChanged(this);
            }
        }
    }

    /// <summary>The record of one data item, with a cell for each of the item's properties.</summary>
    public class DataRecord : Record
    {
        private readonly object _dataItem;
        private List<Cell> _cells;

        public DataRecord(DataPresenterBase presenter, object dataItem) : base(presenter)
        {
            _dataItem = dataItem;
        }

        public override object DataItem => _dataItem;

        public IReadOnlyList<Cell> Cells => _cells ??= Properties(_dataItem)
            .Select(p => new Cell(this, new Field(p.Name, p.DisplayName)))
            .ToList();

        /// <summary>The shown (browsable) properties of an item, none for no item.</summary>
        internal static IEnumerable<PropertyDescriptor> Properties(object item) => item == null
            ? Enumerable.Empty<PropertyDescriptor>()
            : TypeDescriptor.GetProperties(item).Cast<PropertyDescriptor>().Where(p => p.IsBrowsable);
    }

    /// <summary>A column of a grid: the property it shows and its caption.</summary>
    public class Field
    {
        public Field(string name, object label)
        {
            Name = name;
            Label = label;
        }

        public string Name { get; }

        public object Label { get; }
    }

    /// <summary>The value of one field in one record, and the editor that edits it.</summary>
    public class Cell
    {
        public Cell(DataRecord record, Field field)
        {
            Record = record;
            Field = field;
        }

        public DataRecord Record { get; }

        public Field Field { get; }

        public object Tag { get; set; }

        public bool IsEnabled { get; set; } = true;

        public Type EditorType { get; private set; }

        public Style EditorStyle { get; private set; }

        public Type EditAsType { get; private set; }

        /// <summary>Sets the editor the cell edits its value with, its style and the type the value is edited as.</summary>
        public void SetEditorSettings(Type editorType, Style editorStyle, Type editAsType)
        {
            EditorType = editorType;
            EditorStyle = editorStyle;
            EditAsType = editAsType;
        }
    }
}
