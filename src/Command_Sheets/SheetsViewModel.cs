/*
 * Drives the Sheets command's window. OnStartupAsync loads the document's sheets, with their
 * yes/no list flags, into DrawingList. OnRevitContextReady builds the commands that write row
 * ticks, create or delete a list, and export. The list commands reload every sheet after changing
 * the document. Export narrows the sheets chosen for export, may run maintenance and reload them,
 * prints them with the Settings values, may publish the list revision, and then opens the
 * resulting folder.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autodesk.Revit.DB;
using TaskManagement;
using VELDELIA.IO;
using VELDELIA.MVVM;
using VELDELIA.OpenXml;
using VELDELIA.RevitServices;
using VELDELIA.Settings;
using VELDELIARevitElement;

namespace Command_Sheets;

/// <summary>
/// Top view model of the Sheets command: the drawing-list grid, the export settings and the maintenance
/// settings, joined to the sheet, print, maintenance and file-system services.
/// </summary>
public class SheetsViewModel : BaseCommandViewModel, IRegisterAsViewModel
{
    private readonly ISheetService _sheetService;
    private readonly IPrintService _printService;
    private readonly ISheetMaintenanceService _maintenanceService;
    private readonly IFileSystemService _fileSystem;

    public DrawingListViewModel DrawingList { get; }
    public SheetSettingsViewModel Settings { get; }
    public SheetMaintenanceSettings MaintenanceSettings { get; } = new();

    public override SaveOnCloseBehavior SaveOnClose => SaveOnCloseBehavior.Silent;

    public ICommand ExportCommand { get; private set; }
    public ICommand CreateListCommand { get; private set; }
    public ICommand DeleteListCommand { get; private set; }

    public SheetsViewModel(
        DrawingListViewModel drawingList,
        SheetSettingsViewModel settings,
        ISheetService sheetService,
        IPrintService printService,
        ISheetMaintenanceService maintenanceService,
        IFileSystemService fileSystem,
        ITaskManager taskManager,
        ICommandFactoryFactory commandFactoryFactory)
        : base(taskManager, commandFactoryFactory)
    {
        DrawingList = drawingList;
        Settings = settings;
        _sheetService = sheetService;
        _printService = printService;
        _maintenanceService = maintenanceService;
        _fileSystem = fileSystem;
    }

    /// <summary>
    /// Runs from SetRevitContext right after Commands becomes the Revit-aware factory, so the
    /// commands are built here rather than in the constructor; ExportCommand and the two list
    /// commands stay null before this call.
    /// </summary>
    public override void OnRevitContextReady()
    {
        // Row ticks are written through a command of this view model's factory, in Revit context.
        var writeCmd = Commands.Create<(VELDELIARevitSheet sheet, string list, bool value)>(a =>
            _sheetService.WriteYesNoParameter(Document, a.sheet, a.list, a.value));
        DrawingList.SetWriteAction((sheet, list, value) => writeCmd.Execute((sheet, list, value)));

        ExportCommand = Commands.Create(Export);

        CreateListCommand = Commands.Create<string>(async name =>
        {
            // An existing name, a sentinel's included, is left as it is.
            if (DrawingList.AvailableLists.Any(e => e.Name == name) ||
                !_sheetService.CreateDrawingList(UIApplication, Document, name))
                return;
            // The reload comes first so that the new list is among the loaded ones when it is
            // selected; a duplicate name or a failed create skips both steps.
            await ReloadSheets();
            DrawingList.SelectedList = name;
        });

        // Acts on the selected list; the sentinels and built-in parameters are no lists to delete.
        DeleteListCommand = Commands.Create(async () =>
        {
            // A failed delete returns before the reload, leaving the grid as it was.
            if (IsSentinel(DrawingList.SelectedList) || DrawingList.IsSelectedListBuiltIn ||
                !_sheetService.DeleteDrawingList(Document, DrawingList.SelectedList))
                return;
            await ReloadSheets();
        });
    }

    public override Task OnStartupAsync() => ReloadSheets();

    private async Task ReloadSheets() => DrawingList.LoadSheets(await _sheetService.GetAllSheetsWithYesNoAsync(Document));

    private static bool IsSentinel(string list) =>
        list == DrawingListViewModel.AllSheetsSentinel || list == DrawingListViewModel.SelectionSentinel;

    private void Export()
    {
        var sheets = DrawingList.SheetsForExport.ToList();
        // A sentinel selection exports with no list name and therefore no revision info, so the
        // OnlyNewOrAltered filter is skipped for it.
        var listName = IsSentinel(DrawingList.SelectedList) ? null : DrawingList.SelectedList;
        var info = listName == null ? null : _sheetService.GetListRevisionInfo(Document, listName);
        if (Settings.OnlyNewOrAltered && info != null)
            sheets = _sheetService.FilterNewOrAltered(sheets, info);
        // An empty set ends the export here, before maintenance, printing or publishing run.
        if (sheets.Count == 0)
            return;

        if (Settings.RunSheetMaintenance)
        {
            // The export's preliminary-print choice is written over any earlier value before each
            // maintenance run.
            MaintenanceSettings.Preliminary = Settings.PreliminaryPrint;
            _maintenanceService.Run(UIApplication, Document,
                sheets.Select(s => (ViewSheet)Document.GetElement(new ElementId(s.Id))), MaintenanceSettings);
            // Maintenance changes numbers, names, dates and sizes, so the rows are reloaded from the
            // document and the export uses them.
            var ids = sheets.Select(s => s.Id).ToHashSet();
            // Export is synchronous, so it blocks until the reload finishes. The rows are then
            // matched back by Id: the earlier choice of sheets is kept with their changed values,
            // and a sheet no longer in FilteredSheets drops out.
            ReloadSheets().GetAwaiter().GetResult();
            sheets = DrawingList.FilteredSheets.Select(r => r.Sheet).Where(s => ids.Contains(s.Id)).ToList();
        }

        // Enum.Parse throws on a paper size or orientation name that the enum lacks; this stops
        // the export before printing, but after any maintenance has run.
        var folder = _printService.PrintSheets(Document, sheets, Settings.OutputFolder, Settings.ToExportOptions(), listName, info,
            new ExcelPageSetup
            {
                PaperSize = Enum.Parse<ExcelPaperSize>(Settings.DrawingListPaperSize),
                Orientation = Enum.Parse<ExcelPageOrientation>(Settings.DrawingListOrientation),
            });

        if (Settings.PublishRevision)
            _sheetService.PublishListRevision(Document, listName);
        // Reveals the folder that PrintSheets returned, rather than Settings.OutputFolder as set.
        _fileSystem.RevealInExplorer(folder);
    }
}
