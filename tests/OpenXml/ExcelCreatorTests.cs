/*
 * Writes worksheets with ExcelCreator and reads them back with the Open XML SDK. The first test
 * checks schema validity, the sheet name, each cell's text, style index and data type, the
 * auto-filter range and the page setup. The second test checks which cell texts are stored as
 * numbers.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Validation;
using VELDELIA.OpenXml;
using Xunit;

namespace FABAtool.Tests;

public class ExcelCreatorTests
{
    [Fact]
    public void Create_WritesRowsStylesPageSetupAndFilter()
    {
        var folder = TestEnvironment.NewFolder("xlsx");
        var sheet = new ExcelSheet { SheetName = "Drawing list", PageSetup = new ExcelPageSetup { PaperSize = ExcelPaperSize.A3, Orientation = ExcelPageOrientation.Landscape, FitToPageWidth = true } };
        sheet.AddRow().AddCell("Drawing list", ExcelCellFormats.Title);
        // The header row has an empty fourth cell, and the expected filter range still ends at
        // column C.
        sheet.AddRow().AddCell("Number", ExcelCellFormats.TableHeader).AddCell("Name", ExcelCellFormats.TableHeader).AddCell("Rev", ExcelCellFormats.TableHeader).AddCell("");
        sheet.AddRow().AddCell("A-101").AddCell("Plan").AddCell("3", ExcelCellFormats.StatusRevised);

        ExcelCreator.Create(folder, "list", sheet, makeFilterable: true);

        using var document = SpreadsheetDocument.Open(Path.Combine(folder, "list.xlsx"), false);
        Assert.Empty(new OpenXmlValidator().Validate(document));
        Assert.Equal("Drawing list", document.WorkbookPart!.Workbook.Descendants<Sheet>().Single().Name!.Value);
        var worksheet = document.WorkbookPart.WorksheetParts.Single().Worksheet;
        // Each cell is reduced to its text, style index and data type. The title and header
        // formats map to fixed style indices, and the revised-status cell holding 3 is stored as a
        // number.
        var rows = worksheet.Descendants<Row>().Select(r => r.Elements<Cell>().Select(c => (c.CellValue!.Text, c.StyleIndex!.Value, c.DataType!.Value)).ToList()).ToList();
        Assert.Equal(("Drawing list", 5u, CellValues.String), rows[0][0]);
        Assert.Equal(("Number", 6u, CellValues.String), rows[1][0]);
        Assert.Equal(("3", 11u, CellValues.Number), rows[2][2]);
        // The filter starts at the header row below the title and runs to the last data row.
        Assert.Equal("A2:C3", worksheet.Elements<AutoFilter>().Single().Reference!.Value);
        var pageSetup = worksheet.Elements<PageSetup>().Single();
        // A3 landscape with fit to width is written as paper size 8, one page wide and 0 pages
        // high, which in the spreadsheet format means no height limit. The sheet-level FitToPage
        // flag makes those counts apply.
        Assert.Equal((8u, OrientationValues.Landscape, 1u, 0u), (pageSetup.PaperSize!.Value, pageSetup.Orientation!.Value, pageSetup.FitToWidth!.Value, pageSetup.FitToHeight!.Value));
        Assert.True(worksheet.GetFirstChild<SheetProperties>()!.PageSetupProperties!.FitToPage!.Value);
    }

    [Fact]
    public void Create_StoresANumberOnlyWhenItsTextReadsBackUnchanged()
    {
        var folder = TestEnvironment.NewFolder("xlsx");
        var sheet = new ExcelSheet { SheetName = "List" };
        // "001" would read back as 1 and "1.10" as 1.1, and "12,50" uses a comma, so all three
        // stay strings. Only "1.5" reads back unchanged and becomes a number.
        sheet.AddRow().AddCell("001").AddCell("1.10").AddCell("12,50").AddCell("1.5");

        ExcelCreator.Create(folder, "list", sheet);

        using var document = SpreadsheetDocument.Open(Path.Combine(folder, "list.xlsx"), false);
        var cells = document.WorkbookPart!.WorksheetParts.Single().Worksheet.Descendants<Cell>().Select(c => (c.CellValue!.Text, c.DataType!.Value));
        Assert.Equal(new[] { ("001", CellValues.String), ("1.10", CellValues.String), ("12,50", CellValues.String), ("1.5", CellValues.Number) }, cells);
    }
}
