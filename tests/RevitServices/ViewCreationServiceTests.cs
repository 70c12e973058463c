/*
 * Drives ViewCreationService against a document that the constructor seeds with two levels, two
 * scope boxes, floor and ceiling plan view family types, one view template and three title block
 * types. The listing test checks the names offered for each choice. The creation tests check that
 * each selected level and scope box pair yields a plan with that scope box and template. Each plan
 * goes on its own sheet, whose number and name are built from the prefixes, a two-digit level
 * number and the box name, and which gets the smallest title block that fits.
 */
using Autodesk.Revit.DB;
using VELDELIA.RevitServices;
using Xunit;
using static FABAtool.Tests.RevitDocuments;

namespace FABAtool.Tests;

public class ViewCreationServiceTests
{
    private readonly Document _doc = new();
    private readonly ViewCreationService _service = new();
    private readonly Element _north, _south;
    private readonly View _template;

    public ViewCreationServiceTests()
    {
        Element(_doc, BuiltInCategory.OST_Levels, "Plan 1");
        Element(_doc, BuiltInCategory.OST_Levels, "Plan 2");
        _north = Element(_doc, BuiltInCategory.OST_VolumeOfInterest, "North");
        _north.Extent = Box(150, 80);   // 1:100 → 1.5 × 0.8 ft on paper
        _south = Element(_doc, BuiltInCategory.OST_VolumeOfInterest, "South");
        _south.Extent = Box(20, 10);
        new ViewFamilyType(_doc, ViewFamily.FloorPlan);
        new ViewFamilyType(_doc, ViewFamily.CeilingPlan);
        _template = new View(_doc, ViewType.FloorPlan) { Name = "Working plan", IsTemplate = true };
        TitleBlock("A1", 841, 594);
        TitleBlock("A3", 420, 297);
        // This A4 type gets no size parameters or extent, unlike the ones that TitleBlock builds.
        new FamilySymbol(_doc, BuiltInCategory.OST_TitleBlocks, "Other", "A4");
    }

    private void TitleBlock(string name, double widthMm, double heightMm)
    {
        // Title block sizes are given in millimetres and stored in Revit's internal feet.
        double Ft(double mm) => UnitUtils.ConvertToInternalUnits(mm, UnitTypeId.Millimeters);
        // The usable paper is described by width, height and two paper cuts; here the vertical cut
        // is 20 mm and the horizontal one is zero.
        var type = new FamilySymbol(_doc, BuiltInCategory.OST_TitleBlocks, "Frame", name)
            .With("_Width", StorageType.Double, Ft(widthMm)).With("_Height", StorageType.Double, Ft(heightMm))
            .With("papercut_Horisontal", StorageType.Double, 0.0).With("papercut_Vertical", StorageType.Double, Ft(20));
        // The type's extent is also set to the full paper size.
        type.Extent = Box(Ft(widthMm), Ft(heightMm));
    }

    [Fact]
    public void ListsLevelsScopeBoxesViewFamiliesTemplatesAndTitleBlockFamilies()
    {
        Assert.Equal(new[] { "Plan 1", "Plan 2" }, _service.GetLevelNames(_doc));
        Assert.Equal(new[] { "North", "South" }, _service.GetScopeBoxNames(_doc));
        // The names are expected in alphabetical order, not in creation order.
        Assert.Equal(new[] { "CeilingPlan", "FloorPlan" }, _service.GetViewFamilyTypes(_doc));
        Assert.Equal(new[] { "Working plan" }, _service.GetViewTemplateNames(_doc));
        // Each family name is listed once, although Frame has two types.
        Assert.Equal(new[] { "Frame", "Other" }, _service.GetTitleblockFamilyNames(_doc));
    }

    [Fact]
    public void CreatesAPlanAndASheetPerScopeBoxOnTheSmallestTitleBlockThatFits()
    {
        // Plan 1 gives level number 01, so North becomes sheet A-01-North and is named
        // P-Plan-01-North: prefix and midfix, then the level's word, its padded number and the box
        // name.
        var settings = new ViewCreationSettings
        {
            SelectedLevels = { "Plan 1" }, SelectedScopeBoxes = { "North", "South" }, ViewTemplate = "Working plan",
            TitleblockFamily = "Frame", SheetNumberPrefix = "A", SheetNamePrefix = "P", SheetNameMidfix = "-",
        };

        var result = _service.CreateViewsAndSheets(_doc, settings);

        Assert.Empty(result.Warnings);
        Assert.Equal((2, 2, 2), (result.ViewsCreated, result.SheetsCreated, result.ViewportsPlaced));
        var sheets = _doc.Elements.OfType<ViewSheet>().ToList();
        Assert.Equal(new[] { "A-01-North", "A-01-South" }, sheets.Select(s => s.SheetNumber));
        Assert.Equal(new[] { "P-Plan-01-North", "P-Plan-01-South" }, sheets.Select(s => s.Name));
        // North's 1.5 ft on paper is about 457 mm, wider than the A3 frame's 420 mm, so it lands
        // on A1; South's 0.2 × 0.1 ft, about 61 × 30 mm, fits on A3.
        Assert.Equal(new[] { "A1", "A3" }, sheets.Select(s => new FilteredElementCollector(_doc, s.Id).OfCategory(BuiltInCategory.OST_TitleBlocks).Single().Name));
        var plans = sheets.Select(s => (ViewPlan)_doc.GetElement(s.GetAllPlacedViews().Single())).ToList();
        // Each plan carries the scope box it was made for, read back through its Scope Box
        // parameter.
        Assert.Equal(new[] { _north.Id, _south.Id }, plans.Select(p => p.LookupParameter("Scope Box").AsElementId()));
        Assert.All(plans, p => Assert.Equal(_template.Id, p.ViewTemplateId));
    }

    [Fact]
    public void ATwoDigitLevelNumberIsNotPaddedFurther()
    {
        // This third level is added for this test only, and it is the only level selected.
        Element(_doc, BuiltInCategory.OST_Levels, "Plan 12");
        var settings = new ViewCreationSettings { SelectedLevels = { "Plan 12" }, SelectedScopeBoxes = { "South" }, SheetNumberPrefix = "A", SheetNamePrefix = "P", SheetNameMidfix = "-" };

        _service.CreateViewsAndSheets(_doc, settings);

        var sheet = _doc.Elements.OfType<ViewSheet>().Single();
        // 12 already has two digits and stays 12 in both number and name.
        Assert.Equal(("A-12-South", "P-Plan-12-South"), (sheet.SheetNumber, sheet.Name));
    }

    [Fact]
    public void AnUnknownViewFamilyCreatesNothing()
    {
        // Section is not one of the plan families, so the run adds a single warning and creates no
        // plan.
        var settings = new ViewCreationSettings { SelectedLevels = { "Plan 1" }, SelectedScopeBoxes = { "North" }, ViewFamily = "Section" };

        var result = _service.CreateViewsAndSheets(_doc, settings);

        Assert.Single(result.Warnings);
        Assert.Empty(_doc.Elements.OfType<ViewPlan>());
    }
}
