/*
 * Exercises the view-export window. Its view list reads drawing lists as Yes/No view parameters,
 * and ticking a row writes that parameter. The list commands add or remove the parameter on the
 * views, and export writes files for the ticked views. Launch builds the view model from DI, loads
 * the document's saved settings and then sets the Revit context. OnStartupAsync runs before the
 * list is read in every test but the second saving session.
 */
using Xunit;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Command_ExportViews;
using Microsoft.Extensions.DependencyInjection;
using TaskManagement;
using VELDELIA.Infrastructure;
using VELDELIA.IO;
using VELDELIA.MVVM;
using VELDELIA.RevitServices;
using VELDELIA.Settings;

namespace FABAtool.Tests;

public class ExportViewsTests
{
    [Fact]
    public async Task Drawing_lists_load_and_a_tick_create_and_delete_change_the_views()
    {
        var doc = NewDocument();
        var a = AddView(doc, "Plan A", listA: 1);
        // Plan A is on List A (1); Plan B has the parameter but is off the list (0).
        var b = AddView(doc, "Plan B", listA: 0);
        var (vm, _) = Launch(doc);
        await vm.OnStartupAsync();

        vm.ViewList.SelectedList = "List A";
        Assert.Equal(new[] { "Plan A" }, vm.ViewList.FilteredViews.Select(r => r.ViewName));
        // Also shows views off the list, so Plan B can be ticked.
        vm.ViewList.ShowViewsNotOnList = true;
        vm.ViewList.FilteredViews.Single(r => r.ViewName == "Plan B").IsSelected = true;
        // Ticking writes 1 straight to the view's parameter.
        Assert.Equal(1, b.LookupParameter("List A").AsInteger());

        await Run(vm.CreateListCommand, "List B");
        Assert.Equal("List B", vm.ViewList.SelectedList);
        // The new list is a Yes/No parameter on the views, Plan A's included.
        Assert.Equal(SpecTypeId.Boolean.YesNo, a.LookupParameter("List B").Definition.GetDataType());
        await Run(vm.DeleteListCommand, "List B");
        Assert.DoesNotContain("List B", vm.ViewList.AvailableLists);
        // Deleting removes the parameter from the views as well as the name from the list.
        Assert.Null(a.LookupParameter("List B"));
    }

    [Fact]
    public async Task Export_of_two_ticked_views_writes_DWG_files_named_by_the_template_into_a_new_dated_folder()
    {
        var doc = NewDocument();
        foreach (var name in new[] { "Plan A", "Plan B", "Plan C" }) AddView(doc, name);
        // A fresh output folder, so the dated folder below is the first of the day, numbered 001.
        var output = TestEnvironment.NewFolder("exports");
        // Options chosen in one session are saved on close; the next session loads them.
        var (first, _) = Launch(doc);
        (first.Settings.OutputFolder, first.Settings.ExportAsPdf, first.Settings.ExportAsDwg) = (output, false, true);
        first.ViewList.SelectedList = ViewListViewModel.SelectionSentinel;
        new SettingsService().Save(doc, first);
        var (vm, services) = Launch(doc);
        await vm.OnStartupAsync();
        // Every row but Plan C is ticked; only ticked views reach the export.
        foreach (var row in vm.ViewList.FilteredViews.Where(r => r.ViewName != "Plan C")) row.IsSelected = true;

        // RunExport names WPF message boxes; it hands the ticked views and the options on as here.
        var folder = services.GetRequiredService<IPrintViewService>()
            .PrintViews(vm.Document, vm.ViewList.ViewsForExport, vm.Settings.OutputFolder, vm.Settings.ToExportOptions());

        // The folder named by today's date plus "Views 001" lies in the saved output folder, which
        // shows the first session's settings were loaded.
        Assert.Equal(Path.Combine(output, $"{DateTime.Now:yyyy.MM.dd} Views 001"), folder);
        // Sorted because Directory.GetFiles gives no fixed order; there is one DWG per ticked
        // view, named after the view.
        Assert.Equal(new[] { "Plan A.dwg", "Plan B.dwg" }, Directory.GetFiles(folder).Select(Path.GetFileName).Order());
    }

    [Fact]
    public async Task Views_on_sheets_templates_and_schedules_are_not_listed_and_sentinel_or_duplicate_lists_are_refused()
    {
        var doc = NewDocument();
        var a = AddView(doc, "Plan A", listA: 1);
        var placed = AddView(doc, "Placed");
        AddView(doc, "Template").IsTemplate = true;
        new ViewSchedule(doc, "Doors", BuiltInCategory.OST_Doors);
        var sheet = new ViewSheet(doc, "A101");
        // Places the view on a sheet inside a transaction, which drops it from the list.
        RevitDocuments.InTransaction(doc, () => Viewport.Create(doc, sheet.Id, placed.Id, XYZ.Zero));
        var (vm, services) = Launch(doc);
        // A list parameter that happens to bear a sentinel's name.
        services.GetRequiredService<IViewExportService>().CreateDrawingList(vm.UIApplication, doc, ViewListViewModel.SelectionSentinel);
        await vm.OnStartupAsync();

        // Only Plan A is listed; the placed view, the template and the schedule are all left out.
        Assert.Equal(new[] { "Plan A" }, vm.ViewList.FilteredViews.Select(r => r.ViewName));
        // Both commands are expected to be refused: deleting a list named like the sentinel, and
        // creating List A, which already exists.
        await Run(vm.DeleteListCommand, ViewListViewModel.SelectionSentinel);
        await Run(vm.CreateListCommand, "List A");
        // The sentinel-named parameter survives, and Plan A keeps a single List A parameter.
        Assert.NotNull(a.LookupParameter(ViewListViewModel.SelectionSentinel));
        Assert.Single(a.GetParameters("List A"));
    }

    [Fact]
    public async Task After_a_document_switch_a_tick_writes_to_the_view_of_the_new_document()
    {
        var (vm, _) = Launch(NewDocument());
        await vm.OnStartupAsync();
        var other = NewDocument();
        var view = AddView(other, "Other", listA: 0);

        vm.UIApplication.RaiseViewActivated(other);
        (vm.ViewList.SelectedList, vm.ViewList.ShowViewsNotOnList) = ("List A", true);
        // Single: after the switch the list holds only the new document's view.
        vm.ViewList.FilteredViews.Single().IsSelected = true;

        Assert.Equal(1, view.LookupParameter("List A").AsInteger());
    }

    [Fact]
    public async Task Settings_saved_on_close_after_a_document_switch_go_to_the_current_document()
    {
        var hospital = NewDocument();
        AddView(hospital, "Plan A", listA: 1);
        var (first, _) = Launch(hospital);
        first.ViewList.SelectedList = "List A";
        new SettingsService().Save(hospital, first);
        var (vm, _) = Launch(hospital);
        await vm.OnStartupAsync();
        var school = NewDocument();
        AddView(school, "Plan S", listA: 0);

        vm.UIApplication.RaiseViewActivated(school);
        vm.ViewList.SelectedList = ViewListViewModel.SelectionSentinel;
        // CommandHost's close with SaveOnClose Silent, against the view model's current document.
        vm.OnBeforeSave(vm.Document);
        new SettingsService().Save(vm.Document, vm);

        // Each document reloads its own choice: hospital keeps List A and school gets the
        // sentinel.
        Assert.Equal(("List A", ViewListViewModel.SelectionSentinel), (Launch(hospital).Item1.ViewList.SelectedList, Launch(school).Item1.ViewList.SelectedList));
    }

    /// <summary>
    /// Each document gets a new folder of its own, so no test reads another's saved settings.
    /// </summary>
    private static Document NewDocument() => new("P", Path.Combine(TestEnvironment.NewFolder(), "P.rvt"));

    private static View AddView(Document doc, string name, int? listA = null)
    {
        var view = new View(doc, ViewType.DraftingView) { Name = name };
        // With null no List A parameter is added, so the view is on no list.
        if (listA != null) view.AddParameter(new Parameter("List A", StorageType.Integer, listA, SpecTypeId.Boolean.YesNo));
        return view;
    }

    /// <summary>
    /// ExecuteAsync returns a task the test awaits, so the next check runs only after the command
    /// has finished.
    /// </summary>
    private static Task Run(System.Windows.Input.ICommand command, string name) => ((BusyRelayCommand<string>)command).ExecuteAsync(name);

    /// <summary>
    /// The view model as the bootstrapper's registrations build it, prepared in CommandHost's order. The Revit
    /// factory's external event reports failures in a WPF message box, so the commands come from the factory DI
    /// hands out, which runs the same actions at once.
    /// </summary>
    private static (ExportViewsViewModel, ServiceProvider) Launch(Document doc)
    {
        var services = new ServiceCollection()
            .AddSingleton<ICommandFactoryFactory, CommandFactoryFactory>()
            .AddSingleton<IRevitEventService, RevitEventService>()
            .AddSingleton<IFileSystemService, FileSystemService>()
            .AddTransient<ITaskManager, VELDELIATaskManager>()
            .AddSingleton<IViewExportService, ViewExportService>()
            .AddSingleton<IPrintViewService, PrintViewService>()
            .AddTransient<ViewListViewModel>()
            .AddTransient<ViewSettingsViewModel>()
            .AddTransient<ExportViewsViewModel>()
            .BuildServiceProvider();
        var app = new UIApplication(new Application()) { ActiveUIDocument = new UIDocument(doc) };
        // Attached before the view model is resolved, so RaiseViewActivated reaches it in the
        // document-switch tests.
        services.GetRequiredService<IRevitEventService>().EnsureAttached(app);
        var vm = services.GetRequiredService<ExportViewsViewModel>();
        vm.SetExecutionContext(app, doc);
        // Settings load before the Revit context is set; the export test relies on this to see the
        // options saved by the first session.
        new SettingsService().Load(doc, vm);
        vm.SetRevitContext(null, vm.Commands);
        return (vm, services);
    }
}
