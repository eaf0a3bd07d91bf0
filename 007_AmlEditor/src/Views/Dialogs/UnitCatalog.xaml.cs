/*
 * Shows the unit catalog spreadsheet in a grid and builds unit lookups from it. The workbook is
 * read from disk once and cached in a static field, so every window and the static Quantities and
 * CommonCodeTable properties share it. Selecting a cell copies that row's code and symbol into two
 * text boxes, and the copy button raises UnitSelectionChangedEvent with them. Static fields also
 * keep the last worksheet and window size between openings.
 */
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static Aml.Editor.ViewModels.Dialogs.SIUnitsViewModel;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaktionslogik für UnitCatalog.xaml
    /// </summary>
    public partial class UnitCatalog : MetroWindow
    {
        /// <summary>
        /// Index of the worksheet last shown, restored when the next window loads the catalog.
        /// </summary>
        private static int _activeWorksheet = 0;
        private static readonly string Catalog =  Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, @"Catalogs\rec20_Rev17e-2021.xlsx");

        internal event System.EventHandler<(string Code, string Symbol)> UnitSelectionChangedEvent;
        /// <summary>
        /// Set once a window has attached the workbook and cleared on close; while true,
        /// IsCatalogAvailabe returns false.
        /// </summary>
        private static bool _isOpen = false;
        private static Dictionary<string, UnitViewModel> _commonCodeTable;
        private static Infragistics.Documents.Excel.Workbook _workbook = null;

        private static Dictionary<string, QuantityViewModel> _quantities;
        /// <summary>
        /// Last window size, updated on every resize and applied by the constructor, so a reopened
        /// window keeps its size.
        /// </summary>
        private static Size _size = new Size(1496, 800);

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CopyBtn_Click(object sender, RoutedEventArgs e)
        {
            // Sends whatever the text boxes hold, including hand-typed text; the message box shows
            // even with no subscriber.
            UnitSelectionChangedEvent?.Invoke(this, (this.codeTb.Text, symbolTb.Text));
            MessageBox.Show("Unit selected", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _size = e.NewSize;
        }

        public UnitCatalog()
        {
            InitializeComponent();
            LoadCatalog();
            this.Width = _size.Width;
            this.Height = _size.Height;
        }

        public static bool IsCatalogAvailabe
        {
            get {
                if( _isOpen ) return false;
                return File.Exists(Catalog);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            _isOpen = false;
            // Only the grid's reference is cleared; the static workbook stays cached for later
            // windows and lookups.
            this.Table.Workbook = null;
        }

        /// <summary>
        /// Returns a dictionary of common codes
        /// </summary>
        public static Dictionary<string, UnitViewModel> CommonCodeTable
        {
            get
            {
                if (_commonCodeTable != null)
                {
                    return _commonCodeTable;
                }
                // Built once from Quantities and then cached; if the catalog could not be loaded
                // at this point, the empty table is cached and returned from then on.
                _commonCodeTable = new Dictionary<string, UnitViewModel>();
                var quantities = Quantities;
                if (quantities != null)
                {
                    foreach (var unit in quantities.Values.SelectMany(q => q.Units))
                    {
                        // A code found under several quantities keeps the unit seen last, because
                        // the indexer overwrites earlier entries.
                        _commonCodeTable[unit.Code] = unit;
                    }
                }

                return _commonCodeTable;
            }
        }

        /// <summary>
        /// Loads the list of quantities from the UnitCatalog (rec20_Rev17e-2021.xlsx)
        /// </summary>
        public static Dictionary<string, QuantityViewModel> Quantities
        {
            get {

                if( _quantities != null )
                {
                    return _quantities;
                }

                if( !LoadWorkbook() )
                {
                    // A missing catalog yields a new empty dictionary that is not cached, so a
                    // later call tries the load again.
                    return new Dictionary<string, QuantityViewModel>();
                }

                var ws = _workbook.Worksheets["Annex I"];
                _quantities = new Dictionary<string, QuantityViewModel>();
                var rows = ws.Rows.ToList();
                // Starts at 1 to skip the first row. Units are grouped by the long quantity name,
                // so rows repeating a name add to the same quantity.
                for (int i = 1; i < rows.Count; i++)
                {
                    var row = rows[i];
                    var quantityLongName = row.GetCellText(3).Trim();
                    var quantityName = row.GetCellText(4).Trim();
                    var unitTyoe = row.GetCellText(5).Trim();
                    var code = row.GetCellText(6).Trim();
                    var unitName = row.GetCellText(7).Trim();
                    var unitSymbol = row.GetCellText(9).Trim();
                    var unitDoc = row.GetCellText(10).Trim();
                    
                    // Rows whose type column is "D" are dropped before any quantity is created for
                    // them.
                    if (unitTyoe == "D") continue;

                    if (!_quantities.TryGetValue(quantityLongName, out var quantity))
                    {
                        quantity = new QuantityViewModel()
                        {
                            LongName = quantityLongName.Trim(),
                            Name = QuantityViewModel.NormalizeName(quantityLongName)
                        };
                        _quantities.Add(quantityLongName, quantity);
                    }

                    // The quantity is registered before this check, so one whose only rows are
                    // named "one" stays in the dictionary with no units.
                    if (unitName == "one") continue;

                    quantity.AddUnit(new UnitViewModel()
                    {
                        Name = unitName,
                        IsSIUnit = quantityName[0] == '1',
                        IsPrefix = quantityName.Length == 2,
                        OriginalSymbol = unitSymbol,
                        Documentation = unitDoc,
                        Symbol = ReNormalizeUnitString(unitSymbol),
                        Code = code
                    });
                }

                return _quantities;
            }
        }

        private static bool LoadWorkbook()
        {
            if (_workbook != null)
            {
                return true;
            }
            if (!File.Exists(Catalog))
            {
                return false;
            }
               
            _workbook = Infragistics.Documents.Excel.Workbook.Load(File.OpenRead(Catalog));

            return _workbook != null;
        }

        private void LoadCatalog()
        {
            try
            {
                if (!LoadWorkbook())
                {
                    return;
                }
                Table.Workbook = _workbook;
                // The handler is attached before ActiveWorksheet is set, so restoring the saved
                // sheet also runs Table_ActiveWorksheetChanged, which writes the same index back.
                Table.ActiveWorksheetChanged += Table_ActiveWorksheetChanged;
                Table.ActiveWorksheet = _workbook.Worksheets[_activeWorksheet];
                Table.ActiveCellChanged += Table_ActiveCellChanged;
                _isOpen = true;
            }
            catch (Exception ex)
            {
                // Any exception, including one from reading the file, hides the grid and shows its
                // message; _isOpen then stays false.
                this.Table.Visibility = Visibility.Collapsed;
                this.Error.Visibility = Visibility.Visible;
                this.Error.Text = ex.Message;
                return;
            }
        }

        private void Table_ActiveCellChanged(object sender, Infragistics.Controls.Grids.SpreadsheetActiveCellChangedEventArgs e)
        {
            var activeCell = e.NewValue;
            if (this.Table.ActiveWorksheet == null) return;

            // Reads the same columns Quantities uses for code (6) and symbol (9), but from
            // whichever worksheet is active.
            this.codeTb.Text = this.Table.ActiveWorksheet.Rows[activeCell.Row].GetCellText(6);
            this.symbolTb.Text = this.Table.ActiveWorksheet.Rows[activeCell.Row].GetCellText(9);
        }

        private void Table_ActiveWorksheetChanged(object sender, Infragistics.Controls.Grids.SpreadsheetActiveWorksheetChangedEventArgs e)
        {
            if (this.Table.Workbook == null) return;
            _activeWorksheet = this.Table.Workbook.Worksheets.IndexOf(e.NewValue);
        }
    }
}
