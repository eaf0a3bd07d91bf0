using Infragistics.Documents.Excel;

namespace AMLEditor.Tests;

/// <summary>
/// The unit catalogue that ships beside the editor, read as the SI units dialog's UnitCatalog reads it.
/// </summary>
public class UnitCatalogueDataTests
{
    [Fact]
    public void ShippedCatalogueHoldsUnitsInTheColumnsTheUnitCatalogReads()
    {
        using var file = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Catalogs", "rec20_Rev17e-2021.xlsx"));
        var rows = Workbook.Load(file).Worksheets["Annex I"].Rows;

        // Row 0 is the header; then quantity (3), level (4, a leading '1' marks an SI unit), code (6), name (7), symbol (9).
        var metre = rows.Skip(1).Single(r => r.GetCellText(6) == "MTR");
        Assert.Equal("length", metre.GetCellText(3));
        Assert.StartsWith("1", metre.GetCellText(4));
        Assert.Equal("metre", metre.GetCellText(7));
        Assert.Equal("m", metre.GetCellText(9));
        Assert.All(rows.Skip(1), r => Assert.NotEmpty(r.GetCellText(4)));
    }
}
