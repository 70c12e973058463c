/*
 * Checks the fill-pattern command against an in-memory Revit document. A 1 ft square of Boundary
 * detail lines marks the tile, and the other picked detail lines become pattern lines. Each result
 * is read back from the document's FillPatternElement and from the .pat file written beside the
 * project. The private CreatePattern helper replays the service's non-public static steps through
 * reflection, and New, List, Get and Step build and call PatternService's internal types by name.
 * Pick must run before CreatePattern, because PickObjects answers with whatever the selection
 * holds.
 */
using System.Collections;
using System.Globalization;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Command_CreatePattern;
using Microsoft.Extensions.DependencyInjection;
using TaskManagement;
using VELDELIA.Infrastructure;
using VELDELIA.MVVM;
using VELDELIA.RevitServices;
using Xunit;

namespace FABAtool.Tests;

public class CreatePatternTests
{
    [Fact]
    public void Create_makes_a_model_fill_pattern_and_a_pat_file_from_the_picked_detail_lines()
    {
        // Resolved through DI, so vm.Precision below is the view model's own starting value rather
        // than one the test chooses.
        var vm = new ServiceCollection()
            .AddSingleton<ICommandFactoryFactory, CommandFactoryFactory>()
            .AddTransient<ITaskManager, VELDELIATaskManager>()
            .AddSingleton<IPatternService, PatternService>()
            .AddTransient<CreatePatternViewModel>()
            .BuildServiceProvider().GetRequiredService<CreatePatternViewModel>();
        var doc = Square(out var uiApp);
        Pick(uiApp, Draw(doc, "Dash", 0.2, 0.5, 0.8, 0.5), Draw(doc, "Dash", 0.5, 0.9, 0.5, 0.1), Draw(doc, "Dash", 0.75, 0.25, 0.25, 0.75));
        vm.SetExecutionContext(uiApp, doc);
        vm.PatternName = "Hatch";

        CreatePattern(vm.UIApplication, vm.Document, vm.PatternName, vm.Precision);

        var pattern = doc.Elements.OfType<FillPatternElement>().Single(e => e.Name == "Hatch").GetFillPattern();
        // Grid angles come back in radians; Describe turns each grid into a rounded string so the
        // expected values can be written by hand.
        var grids = pattern.GetFillGrids().Select(g => Describe(g.Angle * 180 / Math.PI, g.Origin.U, g.Origin.V, g.Shift, g.Offset, g.GetSegments()));
        Assert.Equal(FillPatternTarget.Model, pattern.Target);
        // The horizontal dash from 0.2 to 0.8 gives 0.6 drawn and 0.4 blank over the 1 ft tile,
        // and the vertical one starts at its lower end (0.5,0.1). The diagonal starts at its left
        // end (0.25,0.75), so it points down at -45°, and its dash and gap of 0.707 are each half
        // the square's 1.414 diagonal. The order follows each line's smallest X: 0.2, 0.25, 0.5.
        Assert.Equal(new[] { "0 @0.2,0.5 0/1 [0.6 0.4]", "-45 @0.25,0.75 0.707/0.707 [0.707 0.707]", "90 @0.5,0.1 0/1 [0.8 0.2]" }, grids);
        // The pattern is expected under a Patterns subfolder beside the saved project, with the
        // pattern name as the file name.
        var pat = File.ReadAllLines(Path.Combine(Path.GetDirectoryName(doc.PathName), "VELDELIA", "Patterns", "Hatch.pat"));
        // The first four lines are the header, and every later line holds one grid.
        Assert.Equal(new[] { ";%VERSION=3.0", ";%UNITS=MM", "*Hatch", ";%TYPE=MODEL" }, pat[..4]);
        // The .pat values are millimetres, so each is divided by 304.8 (mm per foot) before it is
        // compared with the document's grids in feet. Abs drops any sign a dash or gap carries in
        // the file, so only lengths are compared.
        Assert.Equal(grids, pat[4..].Select(l => l.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray())
            .Select(v => Describe(v[0], v[1] / 304.8, v[2] / 304.8, v[3] / 304.8, v[4] / 304.8, v[5..].Select(p => Math.Abs(p) / 304.8))));
    }

    [Fact]
    public void Run_again_with_the_same_name_the_model_pattern_takes_the_new_lines()
    {
        var doc = Square(out var uiApp);
        Pick(uiApp, Draw(doc, "Dash", 0.2, 0.5, 0.8, 0.5));
        CreatePattern(uiApp, doc, "Hatch", 10);
        Pick(uiApp, Draw(doc, "Dash", 0.5, 0.9, 0.5, 0.1));

        CreatePattern(uiApp, doc, "Hatch", 10);

        // The result has two grids in one pattern element. Pick re-selects every detail line
        // already drawn, so the second run sees both dashes, and the same name leaves a single
        // element holding the new grids.
        Assert.Equal(2, doc.Elements.OfType<FillPatternElement>().Single().GetFillPattern().GetFillGrids().Count);
    }

    [Fact]
    public void Boundary_lines_that_are_not_detail_lines_give_no_tile_so_nothing_is_created()
    {
        // No Square here: the boundary is drawn as plain CurveElements, which are model lines
        // rather than detail lines.
        var doc = new Document("P", Path.Combine(TestEnvironment.NewFolder(), "P.rvt"));
        var uiApp = new UIApplication(new Application()) { ActiveUIDocument = new UIDocument(doc) };
        var style = new GraphicsStyle(doc, "Boundary");
        var modelLines = new[] { (0, 0, 1, 0), (1, 0, 1, 1) }.Select(l => new CurveElement(doc, Line.CreateBound(new XYZ(l.Item1, l.Item2, 0), new XYZ(l.Item3, l.Item4, 0)), style));
        // Pick adds every DetailCurve of the document, which here is only the dash.
        Pick(uiApp, modelLines.Append<Element>(Draw(doc, "Dash", 0.2, 0.5, 0.8, 0.5)).ToArray());

        CreatePattern(uiApp, doc, "Hatch", 10);

        // The filter is expected to pass only the dash, so no Boundary points are gathered and
        // CreatePattern returns at its points.Count < 2 guard. That return comes before any
        // pattern or folder is made.
        Assert.Empty(doc.Elements.OfType<FillPatternElement>());
        Assert.False(Directory.Exists(Path.Combine(Path.GetDirectoryName(doc.PathName), "VELDELIA")));
    }

    [Fact]
    public void Lines_reaching_outside_the_tile_are_dropped()
    {
        var doc = Square(out var uiApp);
        // The third falls to the right from above the tile's top edge.
        Pick(uiApp, Draw(doc, "Dash", 0.5, 0.5, 1.5, 0.5), Draw(doc, "Dash", 2, 2, 3, 2), Draw(doc, "Dash", 0.2, 1.2, 0.6, 0.8));

        CreatePattern(uiApp, doc, "Hatch", 10);

        // All three lines are dropped by FilterWithinBoundary, yet a pattern element is still
        // made, holding no grids.
        Assert.Empty(doc.Elements.OfType<FillPatternElement>().Single().GetFillPattern().GetFillGrids());
    }

    [Fact]
    public void A_near_vertical_line_starts_at_its_low_end_and_a_DashDot_line_alternates_dash_and_space_over_the_tile()
    {
        var doc = Square(out var uiApp);
        // The first line leans 0.0004 ft off vertical and is drawn top to bottom, and the X-then-Y
        // sort puts its upper end first. The expected grid is still an exact 90° starting at
        // (0.1,0.1), its lower end.
        Pick(uiApp, Draw(doc, "Dash", 0.1, 0.9, 0.1004, 0.1), Draw(doc, "DashDot", 0.25, 0.25, 0.75, 0.25));

        CreatePattern(uiApp, doc, "Hatch", 10);

        // The DashDot grid adds up to the tile: 15 segments of 1/32 make 0.46875, plus the last
        // gap of 0.53125, for 1 ft.
        var grids = doc.Elements.OfType<FillPatternElement>().Single().GetFillPattern().GetFillGrids()
            .Select(g => Describe(g.Angle * 180 / Math.PI, g.Origin.U, g.Origin.V, g.Shift, g.Offset, g.GetSegments()));
        // Eight dashes of 1/32 ft, each followed by a gap; the last gap runs on to the end of the tile.
        Assert.Equal(new[] { "90 @0.1,0.1 0/1 [0.8 0.2]", $"0 @0.25,0.25 0/1 [{string.Join(" ", Enumerable.Repeat("0.031", 15))} 0.531]" }, grids);
    }

    [Theory]
    [InlineData(1, "45")]
    [InlineData(3, "18.435 18.435 18.435")]
    public void Precision_sets_the_grid_a_diagonal_snaps_to(int precision, string angles)
    {
        var doc = Square(out var uiApp);
        // From (0,0) to (0.9,0.3) the slope is 1/3, so the exact angle is atan(1/3) ≈ 18.435°.
        Pick(uiApp, Draw(doc, "Dash", 0, 0, 0.9, 0.3));

        CreatePattern(uiApp, doc, "Hatch", precision);

        var grids = doc.Elements.OfType<FillPatternElement>().Single().GetFillPattern().GetFillGrids();
        // Precision 1 yields one grid at 45°, the direction of a 1:1 slope. Precision 3 keeps
        // 18.435° and yields three grids at that angle.
        Assert.Equal(angles, string.Join(" ", grids.Select(g => (g.Angle * 180 / Math.PI).ToString("0.###", CultureInfo.InvariantCulture))));
    }

    /// <summary>A saved document holding a 1 ft square drawn with "Boundary" detail lines, all four picked first.</summary>
    private static Document Square(out UIApplication uiApp)
    {
        // Each call gets a fresh folder, so the pattern files of different tests never share a
        // place.
        var doc = new Document("P", Path.Combine(TestEnvironment.NewFolder(), "P.rvt"));
        uiApp = new UIApplication(new Application()) { ActiveUIDocument = new UIDocument(doc) };
        // The sides are drawn corner to corner, so every corner is an endpoint of two sides.
        Draw(doc, "Boundary", 0, 0, 1, 0); Draw(doc, "Boundary", 1, 0, 1, 1); Draw(doc, "Boundary", 1, 1, 0, 1); Draw(doc, "Boundary", 0, 1, 0, 0);
        return doc;
    }

    /// <summary>
    /// Each call makes its own GraphicsStyle, and only its name counts: CreatePattern checks
    /// Name.Contains("Boundary") and hands any other name to ResolveLinestyle.
    /// </summary>
    private static DetailCurve Draw(Document doc, string style, double x0, double y0, double x1, double y1) =>
        new(doc, Line.CreateBound(new XYZ(x0, y0, 0), new XYZ(x1, y1, 0)), new GraphicsStyle(doc, style));

    /// <summary>Pre-selects the given elements, plus every detail line already drawn, for PickObjects to answer with.</summary>
    private static void Pick(UIApplication uiApp, params Element[] elements) =>
        uiApp.ActiveUIDocument.Selection.SetElementIds(uiApp.ActiveUIDocument.Document.Elements.OfType<DetailCurve>().Concat(elements).Select(e => e.Id).Distinct().ToList());

    private static string Describe(double degrees, double u, double v, double shift, double offset, IEnumerable<double> segments) =>
        $"{F(degrees)} @{F(u)},{F(v)} {F(shift)}/{F(offset)} [{string.Join(" ", segments.Select(F))}]";

    /// <summary>
    /// Rounds to three decimals and drops trailing zeros in the invariant culture, e.g. 0.70710678
    /// → "0.707" and 90.0 → "90", so floating-point noise cannot break a match.
    /// </summary>
    private static string F(double value) => Math.Round(value, 3).ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>
    /// The steps PatternService.CreatePattern runs, in its order and with its own private steps, leaving out only its message
    /// boxes (CreatePattern names MessageBox, so it cannot be compiled where WPF is missing).
    /// </summary>
    private static void CreatePattern(UIApplication uiApp, Document doc, string patternName, int precision)
    {
        IList<Reference> refs;
        // PickObjects answers from the selection that Pick set, and the filter is an internal type
        // built by name. A cancel returns before anything is read.
        try { refs = uiApp.ActiveUIDocument.Selection.PickObjects(ObjectType.Element, (ISelectionFilter)New("DetailLineSelectionFilter"), ""); }
        catch (Autodesk.Revit.Exceptions.OperationCanceledException) { return; }

        // Built as List<T> of the internal point and segment types, so they can be handed to the
        // private steps through Invoke.
        var points = List("PatternPoint", Enumerable.Empty<object>());
        var segments = List("PatternSegment", Enumerable.Empty<object>());
        foreach (var r in refs)
        {
            // References that do not resolve to a CurveElement are skipped.
            if (doc.GetElement(r) is not CurveElement ce) continue;
            var ends = new[] { 0, 1 }.Select(ce.GeometryCurve.GetEndPoint).Select(p => New("PatternPoint", p.X, p.Y, p.Z)).ToList();
            // Any style name containing "Boundary" adds both endpoints to the tile outline and
            // makes no segment.
            if (ce.LineStyle.Name.Contains("Boundary")) { points.Add(ends[0]); points.Add(ends[1]); continue; }
            // Endpoints are ordered by X, then by Y, so a segment starts at its left end, or at
            // its lower end when X ties. The drawing direction therefore does not matter.
            var sorted = ends.OrderBy(p => Get(p, "X")).ThenBy(p => Get(p, "Y")).ToList();
            var segment = New("PatternSegment", sorted[0], sorted[1]);
            segment.GetType().GetProperty("Linestyle").SetValue(segment, Step("ResolveLinestyle", ce.LineStyle.Name));
            segments.Add(segment);
        }
        // Fewer than two boundary points means there is no tile, so the method returns before any
        // document change or file write.
        if (points.Count < 2) return;

        var boundary = Step("FindBoundary", points);
        // The expanded points are passed on only to AssignTilingPositions.
        var expandedPoints = Step("ExpandBoundary", boundary, precision);
        // Segments outside the boundary are dropped, and the list is replaced by the step's
        // result.
        segments = (IList)Step("FilterWithinBoundary", boundary, segments);
        // Its return value is not used; its effect is on the segments it receives.
        Step("AssignTilingPositions", segments, expandedPoints, boundary);
        // The extra copies are appended to the same list that gets sorted next.
        foreach (var extra in (IList)Step("CreateTilingDuplicates", segments, boundary)) segments.Add(extra);
        // Sorted by Min X, then Min Y, into a new typed list; this sort fixes the grid order the
        // tests expect.
        segments = List("PatternSegment", segments.Cast<object>().OrderBy(s => Get(Get(s, "Min"), "X")).ThenBy(s => Get(Get(s, "Min"), "Y")));
        var pattern = New("PatternData", patternName, Step("BuildPatternLines", segments, boundary), true);
        Step("CreateRevitFillPattern", doc, pattern);
        // The fill pattern is added to the document before the .pat file is written, and the
        // output folder depends on the pattern name.
        Step("WritePatFile", Step("GetOutputFolder", doc, patternName), pattern);
    }

    /// <summary>
    /// Resolves an internal type by its full name from PatternService's assembly; throwOnError
    /// makes a misspelt name fail at once instead of giving null.
    /// </summary>
    private static Type Internal(string name) => typeof(PatternService).Assembly.GetType("VELDELIA.RevitServices." + name, true);

    /// <summary>
    /// The constructor is chosen by the runtime types of the given arguments.
    /// </summary>
    private static object New(string type, params object[] args) => Activator.CreateInstance(Internal(type), args);

    private static IList List(string type, IEnumerable<object> items)
    {
        var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(Internal(type)));
        foreach (var item in items) list.Add(item);
        return list;
    }

    /// <summary>
    /// Returned as dynamic, so the value keeps its real type where it is used, e.g. as the sort
    /// keys in CreatePattern.
    /// </summary>
    private static dynamic Get(object target, string property) => target.GetType().GetProperty(property).GetValue(target);

    /// <summary>
    /// Calls a non-public static method of PatternService by name; an exception thrown inside
    /// reaches the caller wrapped in a TargetInvocationException.
    /// </summary>
    private static object Step(string name, params object[] args) =>
        typeof(PatternService).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
}
