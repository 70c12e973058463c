/*
 * Drives the QaV workflow on in-memory Revit rooms, floors, instances and nurse-call devices whose
 * bounding boxes act as value sources. Targets seeds each receiving element with every parameter
 * in Written at a placeholder ("-" or 0), so an untouched value stays visible in the result.
 * Launch builds the view model from DI and sets its Revit context so its commands run at once. Two
 * tests call QaVWorkflowService.WriteParameters directly instead.
 */
using Xunit;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Command_QaV_workflow;
using Microsoft.Extensions.DependencyInjection;
using TaskManagement;
using VELDELIA.Infrastructure;
using VELDELIA.MVVM;

namespace FABAtool.Tests;

public class QaVWorkflowTests
{
    /// <summary>
    /// The parameter names the workflow may write; Row reads them in this order, joined by "|".
    /// </summary>
    private static readonly string[] Written =
        { "Baufeld", "Flaechenkategorie", "Projektname", "Realisierungsabschnitt", "Teilquartier", "Strassenname", "Oberflaeche", "ProjizierteFlaeche" };

    /// <summary>
    /// First row: the main floor lies inside the 0..20 room and gets B1, while the floor at x = 30
    /// lies outside it and gets no Baufeld. P and T are the first letters the sources carry, and 36
    /// is a floor's 6 × 6 footprint. Second row: only the option floor changes, Stein comes from
    /// its type Decke_Stein, and 451 is the source box's 41 × 11 plan area.
    /// </summary>
    [Theory]
    [InlineData(true, "B1|Privat|P|-|T|-|-|36 ; |Oeffentlich|P|-|T|-|-|36 ; B1|Privat|P|-|T|-|-|0 ; True True 0")]
    [InlineData(false, "-|-|-|-|-|-|-|0 ; -|-|-|R|-|S|Stein|0 ; -|-|-|-|-|-|-|0 ; False False 451")]
    public void Run_writes_what_the_ticked_boxes_ask_for_and_nothing_else(bool firstHalf, string expected)
    {
        var doc = new Document();
        var level = new Level(doc, "Level 00", 0);
        With(new Room(doc, level, new UV(0, 0), new UV(20, 20), 150), ("Baufeld", "B1"));
        // The floor placed in this design option is the only element outside the main model.
        var option = new DesignOption(doc, new Element(doc) { Category = Category.Of(BuiltInCategory.OST_DesignOptionSets) });
        var mainFloor = Floor(doc, level, 2, "Decke_Holz");
        var optionFloor = Floor(doc, level, 30, "Decke_Stein");
        optionFloor.DesignOption = option;
        var instance = Targets(new FamilyInstance(doc, new FamilySymbol(doc, BuiltInCategory.OST_GenericModel, "Moebel", "Moebel_Beton"))
            { Location = new LocationPoint(new XYZ(5, 5, 0.5)) });
        // All four sources share one box around both floors and the instance, so each of them lies
        // inside every source.
        var sources = new[] { "Realisierungsabschnitt", "Projektname", "Teilquartier", "Strassenname" }
            .Select(kind => Source(doc, kind, new XYZ(-1, -1, -1), new XYZ(40, 10, 2))).ToList();

        // The two halves of the checkboxes are set opposite to each other, so each row also proves
        // that unticked boxes write nothing.
        var vm = Launch(doc);
        (vm.DoBaufeld, vm.DoProjektName, vm.DoTeilQuartier, vm.WriteProjectedArea, vm.IncludeMainModelElements) =
            (firstHalf, firstHalf, firstHalf, firstHalf, firstHalf);
        (vm.DoRealiserungsPhase, vm.DoStrassenname, vm.DoSurfaceMaterial, vm.DoAreaOnNurseCall, vm.ResetFloors) =
            (!firstHalf, !firstHalf, !firstHalf, !firstHalf, !firstHalf);
        vm.RunWorkflowCommand.Execute(null);

        string Row(Element e) => string.Join("|", Written.Select(n => e.LookupParameter(n).AsValueString()));
        // Both slab shape editors end up off when ResetFloors is ticked, the main floor's
        // included.
        Assert.Equal(expected, $"{Row(mainFloor)} ; {Row(optionFloor)} ; {Row(instance)} ; " +
            $"{mainFloor.GetSlabShapeEditor().IsEnabled} {optionFloor.GetSlabShapeEditor().IsEnabled} " +
            sources[0].LookupParameter("ProjizierteFlaeche").AsValueString());
    }

    [Theory]
    [InlineData("Level 00", "B70 B7 True False")]
    [InlineData("Level 01", "")]
    public void Create_Rooms_makes_a_room_from_each_Rooms_floor_on_Level_00_after_walls_stop_bounding(string levelName, string expected)
    {
        var doc = new Document();
        var level = new Level(doc, levelName, 0);
        new ViewPlan(doc, ViewType.FloorPlan, level.Id);
        var wall = new Wall(doc);
        // Only the floor typed Rooms is expected to yield a room; the Decke floor at x 20..28
        // yields none.
        With(new Floor(doc, level, new XYZ(2, 2, 0), new XYZ(8, 8, 1)), ("Rhino Type", "Rooms"), ("Baufeld", "B7"));
        With(new Floor(doc, level, new XYZ(20, 2, 0), new XYZ(28, 8, 1)), ("Rhino Type", "Decke"), ("Baufeld", "B8"));
        var rooms = new CategorySet();
        rooms.Insert(Category.Of(BuiltInCategory.OST_Rooms));
        // Binds Baufeld to the Rooms category, so a new room has the parameter to take B7.
        RevitDocuments.InTransaction(doc, () =>
            doc.ParameterBindings.Insert(new InternalDefinition("Baufeld", SpecTypeId.String.Text), new InstanceBinding(rooms), GroupTypeId.Text));

        Launch(doc).CreateRoomsCommand.Execute(null);

        // (5,5,2) lies over the Rooms floor's 2..8 footprint and (10,5,2) outside it. On Level 01
        // no room is made.
        Assert.Equal(expected, string.Join(";", doc.Elements.OfType<Room>().Select(r =>
            $"{r.Name} {r.LookupParameter("Baufeld").AsString()} {r.IsPointInRoom(new XYZ(5, 5, 2))} {r.IsPointInRoom(new XYZ(10, 5, 2))}")));
        // The walls stop bounding rooms on either level.
        Assert.Equal(0, wall.get_Parameter(BuiltInParameter.WALL_ATTR_ROOM_BOUNDING).AsInteger());
    }

    [Fact]
    public void A_floor_takes_a_source_value_only_with_90_percent_of_its_volume_inside_and_is_cleared_otherwise()
    {
        var doc = new Document();
        var level = new Level(doc, "Level 00", 0);
        // Source box 10 × 10 × 1, volume 100.
        Source(doc, "Projektname", new XYZ(0, 0, 0), new XYZ(10, 10, 1));
        // Volume 10 × 10.5 × 1 = 105, of which 100 lies inside: about 95 %, so it takes P.
        var mostlyInside = Targets(new Floor(doc, level, new XYZ(0, 0, 0), new XYZ(10, 10.5, 1)));
        // Volume 120, of which 100 lies inside: about 83 %, below 90 %, so its placeholder "-" is
        // cleared to an empty string.
        var partlyInside = Targets(new Floor(doc, level, new XYZ(0, 0, 0), new XYZ(10, 12, 1)));

        new QaVWorkflowService().WriteParameters(doc, new QaVWorkflowParameters { DoProjektName = true, IncludeMainModelElements = true });

        Assert.Equal(("P", ""), (mostlyInside.LookupParameter("Projektname").AsString(), partlyInside.LookupParameter("Projektname").AsString()));
    }

    [Fact]
    public void Surface_material_is_written_beside_a_generic_model_that_has_no_type()
    {
        var doc = new Document();
        // An element without a type has to be passed over without stopping the run, so the floor
        // still gets its value.
        Targets(RevitDocuments.Element(doc, BuiltInCategory.OST_GenericModel)); // a shape without a type
        var floor = Floor(doc, new Level(doc, "Level 00", 0), 2, "Decke_Stein");

        new QaVWorkflowService().WriteParameters(doc, new QaVWorkflowParameters { DoSurfaceMaterial = true, IncludeMainModelElements = true });

        Assert.Equal("Stein", floor.LookupParameter("Oberflaeche").AsString());
    }

    /// <summary>The view model as VELDELIABootstrapper registers it and its service. Its commands stay on the plain
    /// factory, which runs them in place: the Revit dispatcher's hop needs WPF.</summary>
    private static QaVWorkflowViewModel Launch(Document doc)
    {
        var vm = new ServiceCollection()
            .AddSingleton<ICommandFactoryFactory, CommandFactoryFactory>()
            .AddTransient<ITaskManager, VELDELIATaskManager>()
            .AddSingleton<IQaVWorkflowService, QaVWorkflowService>()
            .AddTransient<QaVWorkflowViewModel>()
            .BuildServiceProvider()
            .GetRequiredService<QaVWorkflowViewModel>();
        vm.SetExecutionContext(new UIApplication(new Application()), doc);
        vm.SetRevitContext(null, vm.Commands);
        return vm;
    }

    private static Floor Floor(Document doc, Level level, double x, string typeName)
    {
        // A 6 × 6 × 1 floor with its left edge at x, so its footprint area is 36.
        var floor = Targets(new Floor(doc, level, new XYZ(x, 2, 0), new XYZ(x + 6, 8, 1)));
        floor.SetTypeId(new ElementType(doc) { Name = typeName }.Id);
        // Enabled, so that a reset shows as False.
        floor.GetSlabShapeEditor().IsEnabled = true;
        return floor;
    }

    /// <summary>A nurse-call device named by its Comments, carrying the parameter of that name (its first letter).</summary>
    private static FamilyInstance Source(Document doc, string kind, XYZ min, XYZ max) =>
        With(new FamilyInstance(doc, new FamilySymbol(doc, BuiltInCategory.OST_NurseCallDevices, "Quelle", "Quelle"))
            { Extent = new BoundingBoxXYZ { Min = min, Max = max } }, ("Comments", kind), (kind, kind[..1]), ("ProjizierteFlaeche", 0.0));

    /// <summary>
    /// Every Written parameter is set to a placeholder: 0.0 for the number and "-" for text.
    /// </summary>
    private static T Targets<T>(T element) where T : Element =>
        With(element, Written.Select(n => (n, n == "ProjizierteFlaeche" ? (object)0.0 : "-")).ToArray());

    private static T With<T>(T element, params (string Name, object Value)[] parameters) where T : Element
    {
        // Strings get String storage and every other value Double, so numeric placeholders must be
        // doubles.
        foreach (var (name, value) in parameters)
            element.AddParameter(new Parameter(name, value is string ? StorageType.String : StorageType.Double, value));
        return element;
    }
}
