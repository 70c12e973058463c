/*
 * Exercises FlipStateService, which reads the "Hinge side, original" word on each family type and
 * writes a resolved word into the instance's "Hinge side" parameter. The first test wires the
 * service, settings and view model through dependency injection and calls them in the command's
 * order: set the execution context, load settings, validate, then FlipStates with the view model's
 * document and settings. The other tests call the service directly, with settings for unmatched
 * words and for the not-applicable override, and check which instances are left alone.
 */
using Xunit;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Command_FlipState;
using Microsoft.Extensions.DependencyInjection;
using TaskManagement;
using VELDELIA.Infrastructure;
using VELDELIA.MVVM;
using VELDELIA.RevitServices;
using VELDELIA.Settings;

namespace FABAtool.Tests;

public class FlipStateTests
{
    /// <summary>A family instance of a new type; null leaves the type or the instance without its parameter.</summary>
    private static Parameter Place(Document doc, BuiltInCategory category, string typeValue, bool mirrored = false, string instanceValue = "")
    {
        // A null type value still names the type "Plain" but gives it no original parameter. An
        // instanceValue of null adds no instance parameter and returns null. The default empty
        // string adds an empty instance parameter for the service to fill.
        var symbol = new FamilySymbol(doc, category, "Family", typeValue ?? "Plain");
        if (typeValue != null) symbol.AddParameter(new Parameter("Hinge side, original", StorageType.String, typeValue));
        var instance = new FamilyInstance(doc, symbol) { Mirrored = mirrored };
        return instanceValue == null ? null : instance.AddParameter(new Parameter("Hinge side", StorageType.String, instanceValue));
    }

    [Fact]
    public void Run_writes_the_resolved_words_on_doors_windows_generic_models_and_casework()
    {
        var services = new ServiceCollection()
            .AddSingleton<ICommandFactoryFactory, CommandFactoryFactory>()
            .AddSingleton<ISettingsService, SettingsService>()
            .AddSingleton<IFlipStateService, FlipStateService>()
            .AddTransient<ITaskManager, VELDELIATaskManager>()
            .AddTransient<FlipStateViewModel>()
            .BuildServiceProvider();
        var doc = new Document("P");
        var left = Place(doc, BuiltInCategory.OST_Doors, "Left");
        var leftMirrored = Place(doc, BuiltInCategory.OST_Doors, "Left", mirrored: true);
        var rightMirrored = Place(doc, BuiltInCategory.OST_Windows, "Right", mirrored: true);
        var notApplicable = Place(doc, BuiltInCategory.OST_Doors, "Not Applicable", mirrored: true);
        var model = Place(doc, BuiltInCategory.OST_GenericModel, "Mirrored");
        var casework = Place(doc, BuiltInCategory.OST_Casework, "Not Mirrored", mirrored: true);
        var furniture = Place(doc, BuiltInCategory.OST_Furniture, "Left");

        // As CommandHost opens the window, then as Run calls the service.
        var vm = services.GetRequiredService<FlipStateViewModel>();
        vm.SetExecutionContext(new UIApplication(new Application()), doc);
        services.GetRequiredService<ISettingsService>().Load(doc, vm);
        vm.ValidateSettings(doc);
        var result = services.GetRequiredService<IFlipStateService>().FlipStates(vm.Document!, vm.Settings);

        // Doors and windows swap sides when mirrored: Left stays Left, mirrored Left becomes
        // Right, mirrored Right becomes Left, and Not Applicable is kept. Generic models and
        // casework combine the type word with the flag, so unmirrored "Mirrored" stays Mirrored
        // and mirrored "Not Mirrored" becomes Mirrored. Furniture is outside the handled
        // categories and keeps "".
        Assert.Equal(new[] { "Left", "Right", "Left", "Not Applicable", "Mirrored", "Mirrored", "" },
            new[] { left, leftMirrored, rightMirrored, notApplicable, model, casework, furniture }.Select(p => p.AsString()));
        // Four hinge-side writes plus two mirror writes give 6 processed, and furniture is not
        // counted.
        Assert.Equal((4, 2, 6), (result.HingeSideCount, result.MirroredCount, result.TotalProcessed));
    }

    [Theory]
    [InlineData(false, "old", "old")]
    [InlineData(true, "-", "~")]
    public void Unmatched_type_words_are_overwritten_only_when_asked(bool overwrite, string door, string model)
    {
        var doc = new Document();
        var doorParameter = Place(doc, BuiltInCategory.OST_Doors, "Sideways", instanceValue: "old");
        var modelParameter = Place(doc, BuiltInCategory.OST_GenericModel, "Sideways", instanceValue: "old");

        // "Sideways" matches no known word, so with OverwriteOnNoMatch false both keep "old". With
        // true, the door gets NoMatchHinge "-" and the generic model gets NoMatchMirror "~".
        new FlipStateService().FlipStates(doc, new FlipStateSettings { OverwriteOnNoMatch = overwrite, NoMatchHinge = "-", NoMatchMirror = "~" });

        Assert.Equal((door, model), (doorParameter.AsString(), modelParameter.AsString()));
    }

    [Fact]
    public void Not_applicable_wins_and_instances_lacking_a_parameter_are_skipped()
    {
        var doc = new Document();
        var left = Place(doc, BuiltInCategory.OST_Doors, "Left");
        var untyped = Place(doc, BuiltInCategory.OST_Doors, null, instanceValue: "old");
        Place(doc, BuiltInCategory.OST_Windows, "Right", instanceValue: null);

        // Because OriginalNotApplicableHinge is "Left", a door whose type says Left receives
        // InstanceNotApplicableHinge "n/a" instead of a resolved side. The untyped door has no
        // original parameter and keeps "old", and the window has no instance parameter.
        // TotalProcessed is still 3, so skipped instances are counted.
        var result = new FlipStateService().FlipStates(doc, new FlipStateSettings { OriginalNotApplicableHinge = "Left", InstanceNotApplicableHinge = "n/a" });

        Assert.Equal(new[] { "n/a", "old" }, new[] { left, untyped }.Select(p => p.AsString()));
        Assert.Equal(3, result.TotalProcessed);
    }
}
