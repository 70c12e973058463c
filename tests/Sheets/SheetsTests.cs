/*
 * Runs the Sheets command end to end through SheetsViewModel on a document whose sheets and Yes/No
 * list parameters the Sheet helper creates. The tests cover loading sheets by drawing list and
 * writing ticks, creating and deleting lists with their revision parameters, and the path through
 * the Revit dispatcher. They also cover DWG export with an Excel drawing list, revision publishing
 * with the new-or-altered filter, sheet maintenance before export, protection of sentinel and
 * built-in lists, and the file name formatter. Each test exports into its own folder, and list
 * revisions are read back through SheetService.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Command_Sheets;
using DocumentFormat.OpenXml.Packaging;
using FenroVo;
using Microsoft.Extensions.DependencyInjection;
using TaskManagement;
using VELDELIA.Infrastructure;
using VELDELIA.IO;
using VELDELIA.MVVM;
using VELDELIA.OpenXml;
using VELDELIA.RevitServices;
using VELDELIA.Settings;
using VELDELIARevitElement;
using Xunit;
using static FABAtool.Tests.RevitDocuments;
using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;
using PageSetup = DocumentFormat.OpenXml.Spreadsheet.PageSetup;
using Row = DocumentFormat.OpenXml.Spreadsheet.Row;

namespace FABAtool.Tests;

/// <summary>
/// The Sheets command through its top view model. PDF stays off: the PDF path reports failures in a WPF message
/// box, which cannot run here; Export itself names no WPF type and runs as it is.
/// </summary>
public class SheetsTests
{
    /// <summary>
    /// The document gets a file in a fresh folder; its title P shows up in drawing list file names
    /// and in the {Doc} token.
    /// </summary>
    private readonly Document _doc = new("P", Path.Combine(TestEnvironment.NewFolder(), "P.rvt"));
    private readonly UIApplication _uiApp = new(new Application());
    /// <summary>
    /// Each test has its own output folder, so an export can be expected to leave exactly one
    /// subfolder.
    /// </summary>
    private readonly string _output = TestEnvironment.NewFolder("exports");

    [Fact]
    public async Task Sheets_load_by_list_a_tick_is_written_and_a_list_is_created_with_its_revision_and_deleted()
    {
        var a = Sheet("A101", "Plan", issue: 1);
        var b = Sheet("A102", "Section", issue: 0);
        var vm = await Launch();

        vm.DrawingList.SelectedList = "Issue";
        // The two sentinel entries come first, followed by the lists found on the sheets.
        Assert.Equal(new[] { "All Sheets", "Selection", "Issue" }, vm.DrawingList.AvailableLists.Select(e => e.Name));
        // Selecting a list shows only the sheets ticked on it.
        Assert.Equal(new[] { "A101" }, vm.DrawingList.FilteredSheets.Select(r => r.SheetNumber));
        vm.DrawingList.ShowSheetsNotOnList = true;
        // Ticking a row writes straight to the sheet's parameter, as the next assertion shows.
        vm.DrawingList.FilteredSheets.Single(r => r.SheetNumber == "A102").IsSelected = true;
        Assert.Equal(1, b.LookupParameter("Issue").AsInteger());

        // Creating a list selects it, adds a Yes/No parameter to the sheets and adds revision
        // parameters to Project Information.
        await ((BusyRelayCommand<string>)vm.CreateListCommand).ExecuteAsync("Tender");
        Assert.Equal("Tender", vm.DrawingList.SelectedList);
        Assert.Equal(SpecTypeId.Boolean.YesNo, a.LookupParameter("Tender").Definition.GetDataType());
        Assert.NotNull(_doc.ProjectInformation.LookupParameter("Tender_revision_date"));
        // Delete acts on the selected list, which is still Tender.
        await ((BusyRelayCommand)vm.DeleteListCommand).ExecuteAsync(null);
        Assert.DoesNotContain(vm.DrawingList.AvailableLists, e => e.Name == "Tender");
        Assert.Null(a.LookupParameter("Tender"));
        Assert.Null(_doc.ProjectInformation.LookupParameter("Tender_revision"));
    }

    [Fact]
    public async Task A_list_is_created_when_the_Revit_dispatcher_runs_the_action_and_the_view_model_is_busy_until_then()
    {
        var a = Sheet("A101", "Plan");
        var vm = await Launch();
        var dispatcher = new HeldDispatcher();
        // The held dispatcher replaces the one that Launch installed, so the create action waits
        // until the test runs it.
        vm.SetRevitContext(dispatcher, new RevitCommandFactory(dispatcher, vm));

        // This is not awaited yet: the command must stay pending and keep the view model busy.
        var create = ((BusyRelayCommand<string>)vm.CreateListCommand).ExecuteAsync("Tender");
        Assert.Null(a.LookupParameter("Tender"));
        Assert.True(vm.IsBusy);
        // Runs the held action as Revit would when raising the external event.
        dispatcher.Held[0](_uiApp);
        await create;

        Assert.Equal(SpecTypeId.Boolean.YesNo, a.LookupParameter("Tender").Definition.GetDataType());
        Assert.False(vm.IsBusy);
    }

    [Fact]
    public async Task Export_writes_the_ticked_sheets_as_DWG_and_a_drawing_list_marking_new_and_revised_sheets()
    {
        // A101 is issued after the Issue list's revision date, A102 is revised after it, A103 is
        // neither, and A104 is not ticked.
        Sheet("A101", "Plan", "2024-03-01", issue: 1);
        Sheet("A102", "Section", "2023-12-01", "2024-02-02", issue: 1);
        Sheet("A103", "Detail", "2023-12-01", issue: 1);
        Sheet("A104", "Elevation", issue: 0);
        _doc.ProjectInformation.With("Issue_revision", StorageType.String, "A").With("Issue_revision_date", StorageType.String, "2024-01-01");
        var vm = await Launch();
        vm.DrawingList.SelectedList = "Issue";
        (vm.Settings.ExportAsDrawingList, vm.Settings.DrawingListPaperSize) = (true, "A3");

        // Export runs through ICommand.Execute, and its output is checked right after the call.
        vm.ExportCommand.Execute(null);

        var folder = Directory.GetDirectories(_output).Single();
        // The folder name joins today's date in yyyy.MM.dd form, the list name and 001.
        Assert.Equal($"{DateTime.Now:yyyy.MM.dd} Issue 001", Path.GetFileName(folder));
        // Only the three ticked sheets are exported, each named number - name, plus a drawing list
        // named after the list and the document.
        Assert.Equal(new[] { "A101 - Plan.dwg", "A102 - Section.dwg", "A103 - Detail.dwg", "DrawingList_Issue_P.xlsx" }, Files(folder));
        using var xlsx = SpreadsheetDocument.Open(Path.Combine(folder, "DrawingList_Issue_P.xlsx"), false);
        var sheet = xlsx.WorkbookPart!.WorksheetParts.First().Worksheet;
        // Takes the first cell of each row whose value starts with A1, which are the sheet rows,
        // and reads its style index as an ExcelCellFormats value.
        var styles = sheet.Descendants<Row>().Select(r => r.Elements<Cell>().FirstOrDefault()).Where(c => c?.CellValue?.Text.StartsWith("A1") == true)
            .Select(c => (ExcelCellFormats)c.StyleIndex!.Value);
        // New, revised and unchanged rows appear in sheet order, following the same rule as
        // FilterNewOrAltered.
        Assert.Equal(new[] { ExcelCellFormats.StatusNew, ExcelCellFormats.StatusRevised, ExcelCellFormats.Default }, styles);
        Assert.Equal((uint)ExcelPaperSize.A3, sheet.Descendants<PageSetup>().Single().PaperSize!.Value);
    }

    [Fact]
    public async Task Publishing_steps_the_list_revision_0_A_B_dated_today_and_OnlyNewOrAltered_exports_sheets_changed_since()
    {
        Sheet("A101", "Plan", "2024-03-01");
        Sheet("A102", "Section", "2023-12-01");
        var vm = await Launch();
        // A newly created list starts at revision 0.
        await ((BusyRelayCommand<string>)vm.CreateListCommand).ExecuteAsync("Issue");
        vm.DrawingList.ShowSheetsNotOnList = true;
        foreach (var row in vm.DrawingList.FilteredSheets) row.IsSelected = true;
        // Backdates the list's revision date to fall between A102's and A101's issue dates, so
        // only A101 counts as new.
        InTransaction(_doc, () => _doc.ProjectInformation.LookupParameter("Issue_revision_date").Set("2024-01-01"));
        (vm.Settings.PublishRevision, vm.Settings.OnlyNewOrAltered) = (true, true);
        Assert.Equal("0", new SheetService().GetListRevisionInfo(_doc, "Issue").Revision);

        vm.ExportCommand.Execute(null);
        // Only the sheet issued since the revision date is exported.
        Assert.Equal(new[] { "A101 - Plan.dwg" }, Files(Directory.GetDirectories(_output).Single()));
        // Publishing stepped the revision from 0 to A and dated it today.
        Assert.Equal(("A", DateClass.Today), Revision());
        // Nothing was issued or revised since today's publish: nothing is exported or published.
        vm.ExportCommand.Execute(null);
        // The second export finds nothing issued since today's publish, so no second folder
        // appears.
        Assert.Single(Directory.GetDirectories(_output));
        vm.Settings.OnlyNewOrAltered = false;
        vm.ExportCommand.Execute(null);
        // With the filter off, every ticked sheet is exported and the revision steps from A to B,
        // which shows that the empty run did not publish.
        Assert.Equal(("B", DateClass.Today), Revision());
    }

    [Fact]
    public async Task With_RunSheetMaintenance_the_sheets_are_maintained_before_they_are_exported()
    {
        // An empty issue date and a Preliminary flag at 0 give maintenance something to fill in.
        var sheet = Sheet("A/101", "Plan", "").With("Preliminary", StorageType.Integer, 0);
        var vm = await Launch();
        (vm.Settings.RunSheetMaintenance, vm.Settings.PreliminaryPrint, vm.Settings.ExportAsDrawingList) = (true, true, true);
        // With shared-parameter setup off, the test expects no Papersize parameter on the sheet
        // afterwards.
        vm.MaintenanceSettings.RunEnsureSharedParameters = false;

        vm.ExportCommand.Execute(null);

        // Maintenance sanitised the number, set Preliminary for a preliminary print and filled the
        // issue date with today.
        Assert.Equal(("A_101", 1, DateClass.Today), (sheet.SheetNumber, sheet.LookupParameter("Preliminary").AsInteger(), sheet.get_Parameter(BuiltInParameter.SHEET_ISSUE_DATE).AsString()));
        Assert.Null(sheet.LookupParameter("Papersize"));
        var folder = Directory.GetDirectories(_output).Single();
        // The exported file and the drawing list already use the sanitised number; with no list
        // selected, the drawing list name has no list part.
        Assert.Equal(new[] { "A_101 - Plan.dwg", "DrawingList_P.xlsx" }, Files(folder));
        var (rows, _) = ReadXlsx(Path.Combine(folder, "DrawingList_P.xlsx"));
        // The last row holds the sheet: column 0 is its number and column 3 its issue date.
        Assert.Equal(("A_101", DateClass.Today), (rows[^1][0], rows[^1][3]));
    }

    [Fact]
    public async Task After_an_export_with_maintenance_the_next_export_uses_the_maintained_sheets()
    {
        Sheet("A/104", "Details", "").With("Preliminary", StorageType.Integer, 0);
        var vm = await Launch();
        (vm.Settings.RunSheetMaintenance, vm.Settings.PreliminaryPrint, vm.Settings.ExportAsDrawingList) = (true, true, true);
        vm.MaintenanceSettings.RunEnsureSharedParameters = false;
        vm.ExportCommand.Execute(null);

        vm.Settings.RunSheetMaintenance = false;
        // The second export reads the sheets as the first export's maintenance left them.
        vm.ExportCommand.Execute(null);

        // The last folder by name is taken to be the second export's.
        var folder = Directory.GetDirectories(_output).Order().Last();
        Assert.Equal(new[] { "A_104 - Details.dwg", "DrawingList_P.xlsx" }, Files(folder));
        var (rows, _) = ReadXlsx(Path.Combine(folder, "DrawingList_P.xlsx"));
        Assert.Equal(("A_104", DateClass.Today), (rows[^1][0], rows[^1][3]));
    }

    [Fact]
    public async Task Sentinels_and_built_in_lists_are_not_deleted()
    {
        var sheet = Sheet("A101", "Plan");
        // A built-in Yes/No parameter on the sheet is offered as a list too.
        sheet.AddParameter(new Parameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE, "Annotation Crop", StorageType.Integer, 1, SpecTypeId.Boolean.YesNo));
        // A list that bears a sentinel's name.
        new SheetService().CreateDrawingList(_uiApp, _doc, DrawingListViewModel.SelectionSentinel);
        var vm = await Launch();
        var delete = (BusyRelayCommand)vm.DeleteListCommand;

        // Deleting with the sentinel's name selected must leave the same-named sheet parameter in
        // place.
        vm.DrawingList.SelectedList = DrawingListViewModel.SelectionSentinel;
        await delete.ExecuteAsync(null);
        // A built-in list is flagged and shown in brackets, and delete must not remove it.
        vm.DrawingList.SelectedList = "Annotation Crop";
        await delete.ExecuteAsync(null);

        Assert.True(vm.DrawingList.IsSelectedListBuiltIn);
        Assert.Contains(vm.DrawingList.AvailableLists, e => e.DisplayName == "(Annotation Crop)");
        Assert.NotNull(sheet.LookupParameter(DrawingListViewModel.SelectionSentinel));
        Assert.NotNull(sheet.LookupParameter("Annotation Crop"));
    }

    [Fact]
    public void SheetFilenameFormatter_fills_the_tokens_in_any_case_into_a_valid_file_name()
    {
        _doc.ProjectInformation.Name = "Tower Block";
        var sheet = new VELDELIARevitSheet { SheetNumber = "A/101", SheetName = "Plan", CurrentRevision = "B", IssueDate = "2024-03-01" };

        // A blank template falls back to number - name, with the slash made safe for a file name.
        Assert.Equal("A_101 - Plan", SheetFilenameFormatter.Resolve(" ", sheet, _doc));
        // Tokens match regardless of case.
        Assert.Equal("A_101_Plan rev B 2024-03-01", SheetFilenameFormatter.Resolve("{sheetnumber}_{SHEETNAME} rev {Revision} {IssueDate}", sheet, _doc));
        // {Doc} gives the document title P.
        Assert.Equal("Tower Block P", SheetFilenameFormatter.Resolve("{Project} {Doc}", sheet, _doc));
        // ResolveBatch has no sheet, so a sheet token such as {Number} comes out empty and the
        // trailing space is trimmed.
        Assert.Equal("Tower Block", SheetFilenameFormatter.ResolveBatch("{Project} {Number}", _doc));
    }

    /// <summary>
    /// The optional arguments add an issue date, a current revision date and a tick on the Issue
    /// list; a null argument skips that step.
    /// </summary>
    private ViewSheet Sheet(string number, string name, string issued = null, string revised = null, int? issue = null)
    {
        var sheet = new ViewSheet(_doc, number, name);
        if (issued != null) sheet.With(BuiltInParameter.SHEET_ISSUE_DATE, "Sheet Issue Date", issued);
        if (revised != null) sheet.With(BuiltInParameter.SHEET_CURRENT_REVISION_DATE, "Revision Date", revised);
        if (issue != null) sheet.With("Issue", StorageType.Integer, issue, SpecTypeId.Boolean.YesNo);
        return sheet;
    }

    private (string, string) Revision()
    {
        // Reads the Issue list's revision and date fresh from the document.
        var info = new SheetService().GetListRevisionInfo(_doc, "Issue");
        return (info.Revision, info.RevisionDate);
    }

    /// <summary>Holds what is dispatched, as Revit holds an external event's action until it raises it.</summary>
    private sealed class HeldDispatcher : IRevitDispatcher
    {
        /// <summary>
        /// Actions are kept in dispatch order and run only when a test invokes them.
        /// </summary>
        public List<Action<UIApplication>> Held { get; } = new();
        public void Dispatch(Action<UIApplication> action) => Held.Add(action);
    }

    /// <summary>
    /// Sorted file names, so that comparisons do not depend on directory order.
    /// </summary>
    private static string[] Files(string folder) => Directory.GetFiles(folder).Select(Path.GetFileName).Order().ToArray();

    /// <summary>
    /// The view model as the bootstrapper's registrations build it, prepared in CommandHost's order, exporting DWG
    /// into a test folder. The Revit factory's external event reports failures in a WPF message box, so the
    /// commands come from the factory DI hands out, which runs the same actions at once.
    /// </summary>
    private async Task<SheetsViewModel> Launch()
    {
        // Services are singletons and view models transient, resolved through a real service
        // provider.
        var vm = new ServiceCollection()
            .AddSingleton<ICommandFactoryFactory, CommandFactoryFactory>()
            .AddTransient<ITaskManager, VELDELIATaskManager>()
            .AddSingleton<IFileSystemService, FileSystemService>()
            .AddSingleton<ISheetService, SheetService>()
            .AddSingleton<IPrintService, PrintService>()
            .AddSingleton<ISheetMaintenanceService, SheetMaintenanceService>()
            .AddTransient<DrawingListViewModel>()
            .AddTransient<SheetSettingsViewModel>()
            .AddTransient<SheetsViewModel>()
            .BuildServiceProvider()
            .GetRequiredService<SheetsViewModel>();
        vm.SetExecutionContext(_uiApp, _doc);
        // Settings are loaded before the output options below are forced, so the load cannot
        // overwrite them.
        new SettingsService().Load(_doc, vm);
        // A null dispatcher with the view model's own command factory makes commands run at once.
        vm.SetRevitContext(null, vm.Commands);
        (vm.Settings.OutputFolder, vm.Settings.ExportAsPdf, vm.Settings.ExportAsDwg) = (_output, false, true);
        // Startup runs last, once output is set to DWG only, into the test folder.
        await vm.OnStartupAsync();
        return vm;
    }
}
