/*
 * Tests RevitEventService's relaying of Revit UI events, and a SettingsService round trip of a
 * command view model's settings stored against a saved document.
 */
using Xunit;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VELDELIA.Infrastructure;
using VELDELIA.Settings;

namespace FABAtool.Tests;

public class InfrastructureTests
{
    [Fact]
    public void RevitEventService_relays_events_and_reports_a_document_change_only_when_the_path_changes()
    {
        var app = new UIApplication(new Application()) { ActiveUIDocument = new UIDocument(new Document("A", @"C:\Projects\A.rvt")) };
        var service = new RevitEventService();
        service.EnsureAttached(app);
        // Attaching a second time must not add a second set of handlers, as the counts of three
        // activations and one selection below show.
        service.EnsureAttached(app);
        var changes = new List<Document>();
        int selections = 0, activations = 0;
        service.ActiveDocumentChanged += (_, e) => changes.Add(e.NewDocument);
        service.SelectionChanged += (_, _) => selections++;
        service.ViewActivated += (_, _) => activations++;

        var other = new Document("B", @"C:\Projects\B.rvt");
        // This path matches the active document A apart from letter case, so it is not reported as
        // a change. The first switch to B is reported and the repeated B is not, leaving one
        // change.
        app.RaiseViewActivated(new Document("A", @"c:\projects\a.RVT"));
        app.RaiseViewActivated(other);
        app.RaiseViewActivated(other);
        app.RaiseSelectionChanged();

        Assert.Equal(new[] { other }, changes);
        Assert.Equal((3, 1), (activations, selections));
    }

    [Fact]
    public void Settings_of_a_command_view_model_are_loaded_and_saved_as_CommandHost_does()
    {
        var settings = new SettingsService();
        var doc = new Document("P", Path.Combine(TestEnvironment.NewFolder(), "P.rvt"));
        var vm = MvvmTests.Resolve();
        vm.SetExecutionContext(new UIApplication(new Application()), doc);
        settings.Load(doc, vm);
        vm.PatternName = "Hatch";
        vm.Precision = 4;
        // Follows the host's save order of OnBeforeSave then Save. A freshly resolved view model
        // loaded from the same document must then read back the changed pattern name and
        // precision.
        vm.OnBeforeSave(doc);
        settings.Save(doc, vm);

        var again = MvvmTests.Resolve();
        again.SetExecutionContext(vm.UIApplication, doc);
        settings.Load(doc, again);

        Assert.Equal(("Hatch", 4), (again.PatternName, again.Precision));
    }
}
