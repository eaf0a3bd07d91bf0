// Stand-in for the Infragistics Excel library (working replacement of the members the unit catalog calls): a workbook read from an Excel file, handed on to ExcelDataReader.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ExcelDataReader;

namespace Infragistics.Documents.Excel
{
    /// <summary>The worksheets of an Excel file, with the text of their cells.</summary>
    public class Workbook
    {
        private Workbook(WorksheetCollection worksheets)
        {
            Worksheets = worksheets;
        }

        public WorksheetCollection Worksheets { get; }

        /// <summary>Reads every worksheet of the Excel file in <paramref name="stream"/>.</summary>
        public static Workbook Load(Stream stream)
        {
            // The reader asks for the Windows code pages even for .xlsx files.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var worksheets = new List<Worksheet>();
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    var rows = new List<WorksheetRow>();
                    while (reader.Read())
                    {
                        rows.Add(new WorksheetRow(Enumerable.Range(0, reader.FieldCount)
                            .Select(i => Convert.ToString(reader.GetValue(i), CultureInfo.CurrentCulture) ?? string.Empty)
                            .ToArray()));
                    }

                    worksheets.Add(new Worksheet(reader.Name, rows));
                }
                while (reader.NextResult());
            }

            return new Workbook(new WorksheetCollection(worksheets));
        }
    }

    public class WorksheetCollection : List<Worksheet>
    {
        internal WorksheetCollection(IEnumerable<Worksheet> worksheets) : base(worksheets)
        {
        }

        /// <summary>The worksheet of that name, or null.</summary>
        public Worksheet this[string name] => this.FirstOrDefault(w => w.Name == name);
    }

    public class Worksheet
    {
        internal Worksheet(string name, List<WorksheetRow> rows)
        {
            Name = name;
            Rows = rows;
        }

        public string Name { get; }

        /// <summary>All rows from the first, empty rows included, so the index of a row is its row number less one.</summary>
        public IReadOnlyList<WorksheetRow> Rows { get; }
    }

    public class WorksheetRow
    {
        private readonly string[] _cells;

        internal WorksheetRow(string[] cells)
        {
            _cells = cells;
        }

        /// <summary>The text of the cell in the column of that index (from 0); empty for an empty or missing cell.</summary>
        public string GetCellText(int columnIndex) =>
            columnIndex >= 0 && columnIndex < _cells.Length ? _cells[columnIndex] : string.Empty;
    }
}
