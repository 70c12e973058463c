/*
 * Shared helpers for the service tests. They create categorised elements, chain parameters onto
 * them, run changes inside a started and committed transaction, build a bounding box, and read
 * back the first worksheet of a written workbook.
 */
using Autodesk.Revit.DB;
using DocumentFormat.OpenXml.Packaging;
using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;
using Row = DocumentFormat.OpenXml.Spreadsheet.Row;
using AutoFilter = DocumentFormat.OpenXml.Spreadsheet.AutoFilter;

namespace FABAtool.Tests;

/// <summary>Builds stand-in Revit documents for the service tests, and reads back what the services wrote.</summary>
internal static class RevitDocuments
{
    public static Element Element(Document doc, BuiltInCategory category, string name = "") =>
        new Element(doc) { Category = Category.Of(category), Name = name };

    /// <summary>
    /// Returns the element itself so parameters can be chained, as in
    /// Element(...).With(...).With(...). The optional spec types a parameter, for example as a
    /// Yes/No flag.
    /// </summary>
    public static T With<T>(this T element, string name, StorageType type, object value, ForgeTypeId spec = null) where T : Element
    {
        element.AddParameter(new Parameter(name, type, value, spec));
        return element;
    }

    /// <summary>
    /// This overload adds a built-in parameter, which is always stored as a string.
    /// </summary>
    public static T With<T>(this T element, BuiltInParameter builtIn, string name, object value) where T : Element
    {
        element.AddParameter(new Parameter(builtIn, name, StorageType.String, value));
        return element;
    }

    public static void InTransaction(Document doc, Action change)
    {
        // If change throws, Commit is never reached, and the using statement still disposes the
        // transaction.
        using var t = new Transaction(doc, "build");
        t.Start();
        change();
        t.Commit();
    }

    /// <summary>
    /// Only Max is set, at the given width and height with zero depth, and Min keeps its default.
    /// </summary>
    public static BoundingBoxXYZ Box(double width, double height) => new() { Max = new XYZ(width, height, 0) };

    /// <summary>The cell texts of the first worksheet, row by row, and its auto-filter range (or null).</summary>
    public static (List<string[]> Rows, string Filter) ReadXlsx(string path)
    {
        using var x = SpreadsheetDocument.Open(path, false);
        var ws = x.WorkbookPart!.WorksheetParts.First().Worksheet;
        // A cell without a value reads as an empty string, so each array keeps one entry for every
        // cell element in the row.
        var rows = ws.Descendants<Row>().Select(r => r.Elements<Cell>().Select(c => c.CellValue?.Text ?? "").ToArray()).ToList();
        return (rows, ws.Elements<AutoFilter>().FirstOrDefault()?.Reference?.Value);
    }
}
