/*
 * Exercises the sheet services against in-memory Revit documents built by the test helpers. Each
 * test gets a fresh document holding sheet A/101 with a "1 : 50" scale and an A1 title block
 * instance whose Titleblock_scale starts at 0, so maintenance has both a name and a scale to
 * correct. SheetMaintenanceService is checked for renaming, scale and paper-size sync and tag
 * removal. SheetService is checked for drawing lists kept as Yes/No sheet parameters, the default
 * selection, list revision publishing and the new-or-altered filter.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FenroVo;
using VELDELIA.RevitServices;
using Xunit;
using static FABAtool.Tests.RevitDocuments;

namespace FABAtool.Tests;

public class SheetServiceTests
{
    private readonly Document _doc = new("Tower");
    private readonly UIApplication _uiApp = new(new Application());
    private readonly ViewSheet _sheet;

    public SheetServiceTests()
    {
        // The sheet's scale text keeps its spaces here; maintenance is expected to write it back
        // without them.
        _sheet = new ViewSheet(_doc, "A/101", "Ground/First").With(BuiltInParameter.SHEET_SCALE, "Scale", "1 : 50");
        // The title block type is named A1, which the maintenance test expects to come back as the
        // sheet's Papersize.
        var titleBlock = new FamilySymbol(_doc, BuiltInCategory.OST_TitleBlocks, "Frame", "A1");
        // OwnerViewId ties the instance to the sheet, which is how the collector scoped to the
        // sheet's id finds it later.
        new FamilyInstance(_doc, titleBlock) { OwnerViewId = _sheet.Id }.With("Titleblock_scale", StorageType.Integer, 0);
    }

    [Fact]
    public void MaintenanceSanitisesIdentifiersSyncsTheScaleAndRemovesTagsOfMatchingHosts()
    {
        var plan = new View(_doc, ViewType.FloorPlan) { Name = "Level 1" };
        // Placing the plan on the sheet is what brings its tags into the maintenance run; Revit
        // only allows creating a viewport inside a transaction.
        InTransaction(_doc, () => Viewport.Create(_doc, _sheet.Id, plan.Id, XYZ.Zero));
        // Only this tag's host door has the filter text in its name, so it is the one expected to
        // be deleted while the other tag stays valid.
        var demolished = new IndependentTag(_doc, plan.Id, BuiltInCategory.OST_DoorTags, Element(_doc, BuiltInCategory.OST_Doors, "Door demolished").Id);
        var kept = new IndependentTag(_doc, plan.Id, BuiltInCategory.OST_DoorTags, Element(_doc, BuiltInCategory.OST_Doors, "Door").Id);
        var settings = new SheetMaintenanceSettings { RunRemoveInvalidTags = true, TagFilterString = "demolished" };

        var result = new SheetMaintenanceService().Run(_uiApp, _doc, new[] { _sheet }, settings);

        Assert.Empty(result.Warnings);
        // Slashes in both number and name become underscores.
        Assert.Equal(("A_101", "Ground_First"), (_sheet.SheetNumber, _sheet.Name));
        Assert.Equal(("1:50", "A1"), (_sheet.LookupParameter("Drawing scale").AsString(), _sheet.LookupParameter("Papersize").AsString()));
        var titleBlock = new FilteredElementCollector(_doc, _sheet.Id).OfCategory(BuiltInCategory.OST_TitleBlocks).Single();
        // The title block's integer scale is taken from the denominator of the sheet's "1 : 50"
        // scale.
        Assert.Equal(50, titleBlock.LookupParameter("Titleblock_scale").AsInteger());
        Assert.False(demolished.IsValidObject);
        Assert.True(kept.IsValidObject);
    }

    [Fact]
    public async Task ADrawingListIsAYesNoFlagOnEverySheet()
    {
        var service = new SheetService();

        Assert.True(service.CreateDrawingList(_uiApp, _doc, "Issue"));
        var sheets = await service.GetAllSheetsWithYesNoAsync(_doc);
        service.WriteYesNoParameter(_doc, sheets.Single(), "Issue", true);

        // The sheet record carries the raw scale string, spaces included, and the title block type
        // name as its paper size.
        Assert.Equal(("A/101", "1 : 50", "A1"), (sheets[0].SheetNumber, sheets[0].Scale, sheets[0].PaperSize));
        Assert.Contains("Issue", sheets[0].YesNoParameters.Keys);
        Assert.Equal(1, _sheet.LookupParameter("Issue").AsInteger());
        Assert.True(service.DeleteDrawingList(_doc, "Issue"));
        // Deleting the list removes the parameter from the sheet, so the lookup returns null.
        Assert.Null(_sheet.LookupParameter("Issue"));
    }

    [Fact]
    public async Task TheDefaultSelectionIsTheSheetsTickedOnAVeldeliaList()
    {
        // With A/101 from the constructor this makes four sheets; the test relies on
        // GetAllSheetsWithYesNoAsync returning them in a stable order, so indexes 1 and 3 can be
        // ticked and expected back.
        foreach (var number in new[] { "A102", "A103", "A104" }) new ViewSheet(_doc, number, "Plan");
        var service = new SheetService();
        service.CreateDrawingList(_uiApp, _doc, "VELDELIA_PDF");
        var sheets = await service.GetAllSheetsWithYesNoAsync(_doc);
        service.WriteYesNoParameter(_doc, sheets[1], "VELDELIA_PDF", true);
        service.WriteYesNoParameter(_doc, sheets[3], "VELDELIA_PDF", true);

        // A fresh read is passed so that the ticks written above are part of the input.
        var selected = service.GetDefaultSelectedList(await service.GetAllSheetsWithYesNoAsync(_doc));

        Assert.Equal(new[] { sheets[1].SheetNumber, sheets[3].SheetNumber }, selected.Select(s => s.SheetNumber));
    }

    [Theory]
    [InlineData("0", "A")]
    [InlineData("AZ", "BA")]
    [InlineData("ZZ", "AAA")]
    public void PublishingAListStepsItsRevisionAndDatesIt(string revision, string next)
    {
        // The list's revision and its date live on Project Information, in parameters named after
        // the list with the suffixes _revision and _revision_date.
        _doc.ProjectInformation.With("Issue_revision", StorageType.String, revision).With("Issue_revision_date", StorageType.String, "2020-01-01");
        var service = new SheetService();

        service.PublishListRevision(_doc, "Issue");
        var info = service.GetListRevisionInfo(_doc, "Issue");

        // Stepping works like spreadsheet column letters after the initial 0: 0 becomes A, AZ
        // carries to BA and ZZ grows to AAA, while the date becomes today.
        Assert.Equal((next, DateClass.Today), (info.Revision, info.RevisionDate));
    }

    [Fact]
    public void OnlySheetsIssuedOrRevisedSinceTheLastPublishAreNewOrAltered()
    {
        // The first sheet was issued after the cutoff, the second was issued before it but revised
        // after it, and the third is neither.
        var sheets = new[] { ("2024-03-01", ""), ("2023-12-01", "2024-02-02"), ("2023-12-01", "") }
            .Select(d => new VELDELIARevitElement.VELDELIARevitSheet { IssueDate = d.Item1, RevisionDate = d.Item2 }).ToList();

        var altered = new SheetService().FilterNewOrAltered(sheets, new DrawingListRevisionInfo { RevisionDate = "2024-01-01" });

        // Only the first two pass, in their input order.
        Assert.Equal(sheets.Take(2), altered);
    }
}
