/*
 * Tests DWG export of sheets through PrintService and of views through PrintViewService, plus the
 * Excel drawing list written with sheets. Sheets and views are first listed by SheetService or
 * ViewExportService, then printed into a new numbered folder under a fresh test folder. File names
 * come from a naming template with {Number}, {Name} and {Type} placeholders. Later tests check
 * that each exported file goes to its own sheet or view even when one name contains another. The
 * last test checks that values containing "$" sequences are inserted unchanged.
 */
using Autodesk.Revit.DB;
using VELDELIA.IO;
using VELDELIA.RevitServices;
using Xunit;

namespace FABAtool.Tests;

/// <summary>The DWG and drawing-list paths; the PDF paths report failures in a WPF message box, which cannot run here.</summary>
public class PrintServiceTests
{
    private readonly Document _doc = new("Tower");
    /// <summary>
    /// Only DWG export is on. Tests change NamingTemplate and ExportAsDrawingList on this instance,
    /// which xUnit creates anew for each test.
    /// </summary>
    private readonly SheetExportOptions _options = new() { ExportAsPdf = false, ExportAsDwg = true, NamingTemplate = "{Number} - {Name}" };

    /// <summary>
    /// Sorting the names keeps the assertions independent of the order the directory lists files
    /// in.
    /// </summary>
    private static string[] Files(string folder) => Directory.GetFiles(folder).Select(Path.GetFileName).Order().ToArray();

    [Fact]
    public async Task SheetsExportToDwgNamedByTheTemplateWithADrawingList()
    {
        _doc.ProjectInformation.Name = "Tower Block";
        // A102 is created before A101, yet the drawing-list rows come out A101 then A102. Only
        // A102 carries an issue date.
        new ViewSheet(_doc, "A102", "Section").AddParameter(new Parameter(BuiltInParameter.SHEET_ISSUE_DATE, "Sheet Issue Date", StorageType.String, "2024-03-01"));
        new ViewSheet(_doc, "A101", "Plan");
        var sheets = await new SheetService().GetAllSheetsWithYesNoAsync(_doc);
        _options.ExportAsDrawingList = true;
        var info = new DrawingListRevisionInfo { Revision = "B", RevisionDate = "2024-01-01" };

        // The label "Issue" yields both the folder suffix "Issue 001" and the drawing-list file
        // name, together with the document title "Tower". The project name "Tower Block" appears
        // only inside the list.
        var folder = new PrintService(new FileSystemService()).PrintSheets(_doc, sheets, TestEnvironment.NewFolder(), _options, "Issue", info);

        Assert.EndsWith(" Issue 001", folder);
        Assert.Equal(new[] { "A101 - Plan.dwg", "A102 - Section.dwg", "DrawingList_Issue_Tower.xlsx" }, Files(folder));
        var (rows, _) = RevitDocuments.ReadXlsx(Path.Combine(folder, "DrawingList_Issue_Tower.xlsx"));
        // Row 0 holds the label and row 1 the project name, row 2 carries the revision in its
        // second cell, and from row 4 the sheet table follows with its header.
        Assert.Equal(new[] { "Issue", "Project: Tower Block" }, rows.Take(2).Select(r => r[0]));
        Assert.Equal(new[] { "Sheet Number", "A101", "A102" }, rows.Skip(4).Select(r => r[0]));
        Assert.Equal("Rev.: B", rows[2][1]);
    }

    [Fact]
    public async Task ViewsExportToDwgNamedByTheTemplate()
    {
        new View(_doc, ViewType.FloorPlan) { Name = "Level 1" };
        new View(_doc, ViewType.Section) { Name = "Section A" };
        // The view template is not exported, and the folder for views is labelled "Views".
        new View(_doc, ViewType.FloorPlan) { Name = "Template", IsTemplate = true };
        var views = await new ViewExportService().GetAllViewsWithYesNoAsync(_doc);
        // {Type} resolves to the view type's name, for example FloorPlan.
        _options.NamingTemplate = "{Type} - {Name}";

        var folder = new PrintViewService(new FileSystemService()).PrintViews(_doc, views, TestEnvironment.NewFolder(), _options);

        Assert.EndsWith(" Views 001", folder);
        Assert.Equal(new[] { "FloorPlan - Level 1.dwg", "Section - Section A.dwg" }, Files(folder));
    }

    [Fact]
    public async Task ALongerSheetNumberOrViewNameKeepsItsOwnDwgFromAShorterOneItContains()
    {
        // Walked shortest first, each would take the file listed first among those containing it.
        var sheets = new[] { ("A1", "Plan"), ("A10", "Detail"), ("A100", "Roof"), ("A1000", "Site") };
        var views = new[] { "Schnitt 1", "Schnitt 10", "Schnitt 100", "Schnitt 1000" };
        foreach (var (number, name) in sheets) new ViewSheet(_doc, number, name);
        foreach (var name in views) new View(_doc, ViewType.Section) { Name = name };

        // Sheets use the default "{Number} - {Name}", and the views are then switched to "{Name}"
        // alone. Each file's text must be the name of the sheet or view it belongs to.
        var sheetFolder = new PrintService(new FileSystemService()).PrintSheets(_doc, await new SheetService().GetAllSheetsWithYesNoAsync(_doc), TestEnvironment.NewFolder(), _options, "Issue", null);
        _options.NamingTemplate = "{Name}";
        var viewFolder = new PrintViewService(new FileSystemService()).PrintViews(_doc, await new ViewExportService().GetAllViewsWithYesNoAsync(_doc), TestEnvironment.NewFolder(), _options);

        // Each file holds the names of the views Revit drew into it.
        Assert.All(sheets, s => Assert.Equal(s.Item2, File.ReadAllText(Path.Combine(sheetFolder, $"{s.Item1} - {s.Item2}.dwg")).Trim()));
        Assert.All(views, v => Assert.Equal(v, File.ReadAllText(Path.Combine(viewFolder, v + ".dwg")).Trim()));
    }

    [Fact]
    public async Task ASheetWithoutAFileOfItsOwnDoesNotTakeTheFileOfASheetWhoseNameHoldsItsNumber()
    {
        // Sheet 2 yields no file, and its number appears in the file name of sheet 1, "1 - Level
        // 2.dwg", which must not be assigned to it.
        new ViewSheet(_doc, "2", "Cover") { IsTemplate = true }; // one Revit cannot print
        new ViewSheet(_doc, "1", "Level 2");

        var folder = new PrintService(new FileSystemService()).PrintSheets(_doc, await new SheetService().GetAllSheetsWithYesNoAsync(_doc), TestEnvironment.NewFolder(), _options, "Issue", null);

        Assert.Equal(new[] { "1 - Level 2.dwg" }, Files(folder));
    }

    [Fact]
    public void ADollarInASheetOrViewValueIsInsertedLiterally()
    {
        var sheet = new VELDELIARevitElement.VELDELIARevitSheet { SheetNumber = "A102", SheetName = "Costs $$ 2024" };
        var view = new VELDELIARevitElement.VELDELIARevitView { Name = "Plan $0 West" };

        // "$$" and "$0" are sequences a regex replacement would rewrite, and both must appear
        // unchanged in the resolved name.
        Assert.Equal("A102 - Costs $$ 2024", SheetFilenameFormatter.Resolve("{Number} - {Name}", sheet, _doc));
        // Text outside braces is kept as written, so "A102" here is literal and not a placeholder.
        Assert.Equal("A102 - Plan $0 West", ViewFilenameFormatter.Resolve("A102 - {Name}", view, _doc));
    }
}
