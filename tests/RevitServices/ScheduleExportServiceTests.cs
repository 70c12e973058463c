/*
 * Tests ScheduleExportService on a document holding two doors, one window, a door schedule with a
 * Yes/No parameter, a door schedule template and a window schedule. The tests list schedules with
 * their Yes/No flags, write one flag, export the door schedule to workbook and CSV, and check that
 * an empty export creates nothing. The constructor rebuilds this document for every test.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VELDELIA.IO;
using VELDELIA.RevitServices;
using Xunit;
using static FABAtool.Tests.RevitDocuments;

namespace FABAtool.Tests;

public class ScheduleExportServiceTests
{
    private readonly Document _doc = new("Tower");
    private readonly ScheduleExportService _service = new(new FileSystemService());
    private readonly ViewSchedule _doors;

    public ScheduleExportServiceTests()
    {
        Element(_doc, BuiltInCategory.OST_Doors).With("Mark", StorageType.String, "D1").With("Level", StorageType.String, "L1");
        Element(_doc, BuiltInCategory.OST_Doors).With("Mark", StorageType.String, "D2");
        Element(_doc, BuiltInCategory.OST_Windows).With("Mark", StorageType.String, "W1");
        _doors = new ViewSchedule(_doc, "Door Schedule", BuiltInCategory.OST_Doors, "Mark", "Level")
            .With("Issued", StorageType.Integer, 0, SpecTypeId.Boolean.YesNo);
        // A template schedule must be left out of the listing.
        new ViewSchedule(_doc, "Template", BuiltInCategory.OST_Doors, "Mark") { IsTemplate = true };
        new ViewSchedule(_doc, "A Window Schedule", BuiltInCategory.OST_Windows, "Mark");
    }

    [Fact]
    public async Task ListsSchedulesWithTheirYesNoFlagsAndWritesAFlag()
    {
        var schedules = await _service.GetAllSchedulesWithYesNoAsync(_doc);

        // Names come back sorted and without the template, so schedules[1] is the door schedule.
        Assert.Equal(new[] { "A Window Schedule", "Door Schedule" }, schedules.Select(s => s.Name));
        Assert.Equal(new[] { "Issued" }, schedules[1].YesNoParameters.Keys);

        // Writing true stores 1 in the integer-backed Yes/No parameter.
        _service.WriteYesNoParameter(_doc, schedules[1], "Issued", true);
        Assert.Equal(1, _doors.LookupParameter("Issued").AsInteger());
    }

    [Fact]
    public async Task ExportsEachScheduleToAFilterableWorkbookAndCsv()
    {
        var settings = new ScheduleExportSettings { OutputFolder = TestEnvironment.NewFolder(), MakeFilterable = true, IncludeCsv = true };
        // The same settings are exported twice, once from the listed entries and once from the
        // schedules selected in the UI document. The two runs must produce separate output
        // folders.
        var door = (await _service.GetAllSchedulesWithYesNoAsync(_doc)).Where(s => s.Name == "Door Schedule");
        var uiDoc = new UIDocument(_doc);
        uiDoc.Selection.SetElementIds(new[] { _doors.Id });

        var byDto = _service.Export(_doc, door, settings);
        var bySelection = _service.Export(_doc, _service.GetExportableSchedules(uiDoc), settings);

        Assert.Equal((1, 1), (byDto.SchedulesExported, bySelection.SchedulesExported));
        Assert.NotEqual(byDto.OutputFolder, bySelection.OutputFolder);
        var (rows, filter) = ReadXlsx(Path.Combine(bySelection.OutputFolder, "Door Schedule.xlsx"));
        // The title row comes first, then the headers, then one row per door. D2 has no Level so
        // its cell is empty, and window W1 is absent. The filter spans the headers through the
        // last door row.
        Assert.Equal(new[] { "Door Schedule|", "Mark|Level", "D1|L1", "D2|" }, rows.Select(r => string.Join("|", r)));
        Assert.Equal("A2:B4", filter);
        // The CSV's second line holds the quoted column headers.
        Assert.Equal("\"Mark\",\"Level\"", File.ReadAllLines(Path.Combine(byDto.OutputFolder, "Door Schedule.csv"))[1]);
    }

    [Fact]
    public void NothingToExportCreatesNoFolder()
    {
        // The output folder does not exist yet. An empty schedule list must leave it that way and
        // return one warning.
        var settings = new ScheduleExportSettings { OutputFolder = Path.Combine(TestEnvironment.NewFolder(), "out") };

        var result = _service.Export(_doc, new List<ViewSchedule>(), settings);

        Assert.Single(result.Warnings);
        Assert.False(Directory.Exists(settings.OutputFolder));
    }
}
