// Stand-in for the Infragistics WPF spreadsheet library (plain stand-in): the spreadsheet that shows the unit catalog.
using System;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Documents.Excel;

namespace Infragistics.Controls.Grids
{
    /// <summary>Shows a worksheet of a workbook; changing the active worksheet raises ActiveWorksheetChanged. The user activates cells, so this stand-in raises no ActiveCellChanged.</summary>
    public class XamSpreadsheet : Control
    {
        public static readonly DependencyProperty WorkbookProperty =
            DependencyProperty.Register(nameof(Workbook), typeof(Workbook), typeof(XamSpreadsheet));

        public static readonly DependencyProperty ActiveWorksheetProperty =
            DependencyProperty.Register(nameof(ActiveWorksheet), typeof(Worksheet), typeof(XamSpreadsheet),
                new PropertyMetadata(null, (d, e) => ((XamSpreadsheet)d).ActiveWorksheetChanged?.Invoke(d,
                    new SpreadsheetActiveWorksheetChangedEventArgs((Worksheet)e.NewValue))));

        public Workbook Workbook
        {
            get => (Workbook)GetValue(WorkbookProperty);
            set => SetValue(WorkbookProperty, value);
        }

        public Worksheet ActiveWorksheet
        {
            get => (Worksheet)GetValue(ActiveWorksheetProperty);
            set => SetValue(ActiveWorksheetProperty, value);
        }

        public event EventHandler<SpreadsheetActiveWorksheetChangedEventArgs> ActiveWorksheetChanged;

        public event EventHandler<SpreadsheetActiveCellChangedEventArgs> ActiveCellChanged;
    }

    /// <summary>The address of a cell: its row index, from 0.</summary>
    public class SpreadsheetCell
    {
        public int Row { get; }
    }

    public class SpreadsheetActiveWorksheetChangedEventArgs : EventArgs
    {
        public SpreadsheetActiveWorksheetChangedEventArgs(Worksheet newValue)
        {
            NewValue = newValue;
        }

        public Worksheet NewValue { get; }
    }

    public class SpreadsheetActiveCellChangedEventArgs : EventArgs
    {
        public SpreadsheetCell NewValue { get; }
    }
}
