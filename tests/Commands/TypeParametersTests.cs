/*
 * Exercises the type-parameter editor. Its view model lists family types by category tab or from
 * the current selection, shows each editable parameter as a row with a kind, and writes an edited
 * row back to its type. Writes are debounced onto the synchronization context in place when a
 * value is set. Every edit therefore goes through Edit, which captures what is posted and runs it
 * on the test thread. Open resolves a fresh view model on each call, so reopening shows what was
 * actually stored.
 */
using System.Collections.Concurrent;
using Xunit;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Command_TypeParameters;
using Microsoft.Extensions.DependencyInjection;
using TaskManagement;
using VELDELIA.Infrastructure;
using VELDELIA.MVVM;
using VELDELIA.RevitServices;
using static Command_TypeParameters.ParameterEditorKind;

namespace FABAtool.Tests;

public class TypeParametersTests
{
    private readonly Document _doc = new("P", "/projects/P.rvt");
    private readonly UIApplication _app;
    private readonly FamilySymbol _wall, _door;

    /// <summary>A project in metres with a wall type and a door type; lengths are shown in millimetres (the default preference).</summary>
    public TypeParametersTests()
    {
        _app = new UIApplication(new Application()) { ActiveUIDocument = new UIDocument(_doc) };
        _doc.GetUnits().SetFormatOptions(SpecTypeId.Length, new FormatOptions(UnitTypeId.Meters));
        _wall = new FamilySymbol(_doc, BuiltInCategory.OST_Walls, "Basic Wall", "Generic 200");
        _wall.AddParameter(new Parameter("Fire Rated", StorageType.Integer, 1, SpecTypeId.Boolean.YesNo));
        _wall.AddParameter(new Parameter("Width", StorageType.Double, 0.5, SpecTypeId.Length));
        _wall.AddParameter(new Parameter("Type Mark", StorageType.String, "W1"));
        _wall.AddParameter(new Parameter("Layers", StorageType.Integer, 2));
        _wall.AddParameter(new Parameter("Family Name", StorageType.String, "Basic Wall", isReadOnly: true));
        _door = new FamilySymbol(_doc, BuiltInCategory.OST_Doors, "Single", "900 x 2100");
    }

    [Fact]
    public void Category_tab_lists_its_types_by_kind_and_an_edit_in_millimetres_is_written_to_the_type_in_feet()
    {
        var type = Assert.Single(Open("Walls").SelectedCategory.Types);
        Assert.Equal("Basic Wall : Generic 200", type.DisplayName);
        // The five wall-type rows come in kind order, with Type Mark and Family Name as the two
        // Text rows. This is not the order the parameters were added in.
        Assert.Equal(new[] { Text, Text, Integer, Number, YesNo }, type.EditableParameters.Select(p => p.Kind));
        var width = Row(type, "Width");
        // 0.5 ft is shown as 0.5 × 304.8 = 152.4 mm, although the project's length unit is metres.
        Assert.Equal("152.4", width.TextValue);

        // Two entries in quick succession; the checks below need the last one to win.
        Edit(() => { width.TextValue = "12"; width.TextValue = "1200"; });

        // 1200 mm goes back to internal feet as 1200 / 304.8 ≈ 3.937, compared to nine decimals.
        Assert.Equal(1200 / 304.8, _wall.LookupParameter("Width").AsDouble(), 9);
        // False here means no transaction is still open after the write.
        Assert.False(_doc.IsModifiable);
        // A freshly opened view model reads the stored value back as 1200.
        Assert.Equal("1200", Row(Open("Walls").SelectedCategory.Types[0], "Width").TextValue);
    }

    [Fact]
    public void A_read_only_parameter_is_not_editable()
    {
        var row = Row(Open("Walls").SelectedCategory.Types[0], "Family Name");
        Assert.False(row.IsEditable);
        // No debounced call at all: setting a read-only row's text schedules no write.
        Assert.Equal(0, Edit(() => row.TextValue = "Other"));
    }

    [Theory]
    [InlineData("Width", "wide")]
    [InlineData("Layers", "2.5")]
    public void An_unparseable_entry_writes_nothing(string name, string entry)
    {
        // The stored value is compared as shown before and after the edit, so any change fails.
        var before = _wall.LookupParameter(name).AsValueString();
        Edit(() => Row(Open("Walls").SelectedCategory.Types[0], name).TextValue = entry);
        Assert.Equal(before, _wall.LookupParameter(name).AsValueString());
        Assert.False(_doc.IsModifiable);
    }

    [Fact]
    public void A_yes_no_edit_writes_one_or_zero()
    {
        var row = Row(Open("Walls").SelectedCategory.Types[0], "Fire Rated");
        Edit(() => row.BoolValue = false);
        // Yes/No is stored as the integer 0 or 1.
        Assert.Equal(0, _wall.LookupParameter("Fire Rated").AsInteger());
        Edit(() => row.BoolValue = true);
        Assert.Equal(1, _wall.LookupParameter("Fire Rated").AsInteger());
    }

    [Fact]
    public void Of_two_parameters_sharing_a_name_the_first_is_shown_and_written()
    {
        _door.AddParameter(new Parameter("Fire Rating", StorageType.String, "EI60"));
        var second = new Parameter("Fire Rating", StorageType.String, "EI90");
        _door.AddParameter(second);
        var row = Row(Open("Doors").SelectedCategory.Types[0], "Fire Rating");
        Assert.Equal("EI60", row.TextValue);

        Edit(() => row.TextValue = "EI30");

        // Reopened, the row shows EI30, while the second parameter still holds EI90.
        Assert.Equal(("EI30", "EI90"), (Row(Open("Doors").SelectedCategory.Types[0], "Fire Rating").TextValue, second.AsString()));
    }

    [Fact]
    public void Selection_tab_lists_the_types_of_the_selected_instances_once_each()
    {
        // Two instances of the door type and one of the wall type, with a door first.
        var ids = new[] { new FamilyInstance(_doc, _door), new FamilyInstance(_doc, _wall), new FamilyInstance(_doc, _door) };
        _app.ActiveUIDocument.Selection.SetElementIds(ids.Select(i => i.Id).ToList());

        var tab = Open(TypeParametersViewModel.SelectionTabName).SelectedCategory;

        // Each type appears once, in the order it was first selected.
        Assert.Equal(new[] { "Single : 900 x 2100", "Basic Wall : Generic 200" }, tab.Types.Select(t => t.DisplayName));
    }

    [Fact]
    public void After_a_document_switch_the_tab_reloads_from_the_document_edits_are_written_to()
    {
        var vm = Open("Walls");
        var other = new Document("Q", "/projects/Q.rvt");
        var curtain = new FamilySymbol(other, BuiltInCategory.OST_Walls, "Curtain Wall", "CW1");
        curtain.AddParameter(new Parameter("Type Mark", StorageType.String, "C1"));

        // Raised through the application that Open attached to the event service, which moves the
        // view model to the other document.
        _app.RaiseViewActivated(other);
        // The Walls tab now holds only the other document's curtain type.
        var type = Assert.Single(vm.SelectedCategory.Types);
        Edit(() => Row(type, "Type Mark").TextValue = "C2");

        Assert.Equal("Curtain Wall : CW1", type.DisplayName);
        Assert.Equal("C2", curtain.LookupParameter("Type Mark").AsString());
    }

    /// <summary>The view model as DI makes it, given the document and its Revit context as CommandHost does, on the named tab.</summary>
    private TypeParametersViewModel Open(string tab)
    {
        var services = new ServiceCollection()
            .AddSingleton<ICommandFactoryFactory, CommandFactoryFactory>()
            .AddTransient<ITaskManager, VELDELIATaskManager>()
            .AddSingleton<ITypeParameterService, TypeParameterService>()
            .AddSingleton<IUnitFormatter, UnitFormatter>()
            .AddSingleton<IRevitEventService, RevitEventService>()
            .AddTransient<TypeParametersViewModel>()
            .BuildServiceProvider();
        // Hooks the event service to this application, so RaiseViewActivated reaches the view
        // model.
        services.GetRequiredService<IRevitEventService>().EnsureAttached(_app);
        var vm = services.GetRequiredService<TypeParametersViewModel>();
        vm.SetExecutionContext(_app, _doc);
        // The Revit dispatcher names WPF types; the factory DI gave runs each write at once, as the external event does.
        vm.SetRevitContext(null, vm.Commands);
        // Single fails the test if no tab or more than one has this name.
        vm.SelectedCategory = vm.Categories.Single(c => c.DisplayName == tab);
        return vm;
    }

    /// <summary>
    /// Single also shows that two parameters sharing a name give one row.
    /// </summary>
    private static ParameterEditorViewModel Row(TypeItemViewModel type, string name) =>
        type.EditableParameters.Single(p => p.Name == name);

    /// <summary>
    /// Makes the edits as the window's bindings do, on a UI thread of the test's own, then runs what each debounced
    /// call posts back to it once its timer has fired. Returns the number of debounced calls.
    /// </summary>
    private static int Edit(Action edit)
    {
        var ui = new UiThread();
        var previous = SynchronizationContext.Current;
        // The context is in place only while the edit runs and is restored afterwards, so
        // debounced calls started during the edit post back to this UiThread.
        SynchronizationContext.SetSynchronizationContext(ui);
        try { edit(); }
        finally { SynchronizationContext.SetSynchronizationContext(previous); }
        // Waits up to 5 s for each counted call to post back, so a missing post fails the test
        // instead of hanging it.
        for (var i = 0; i < ui.Calls; i++)
        {
            Assert.True(ui.Posted.TryTake(out var run, 5000));
            // Runs on the test thread, as the window's UI thread would.
            run();
        }
        return ui.Calls;
    }

    /// <summary>
    /// Keeps posted work for Edit to run; nothing posted runs on its own.
    /// </summary>
    private sealed class UiThread : SynchronizationContext
    {
        public BlockingCollection<Action> Posted { get; } = new();
        /// <summary>
        /// Counted from OperationStarted, which an async void method raises on the context it
        /// starts under.
        /// </summary>
        public int Calls { get; private set; }
        public override void OperationStarted() => Calls++;
        /// <summary>
        /// Post may come from a timer thread; the BlockingCollection lets Edit wait for the work on
        /// the test thread.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) => Posted.Add(() => d(state));
    }
}
