/*
 * Checks how SettingsService routes properties marked with VELDELIASetting to a store by scope,
 * including properties of nested objects such as ToolSettings.Document. The first test saves, then
 * reloads through a new service, and shows that another project sees only the user-scoped value.
 * The second shows that with no document only the user scope is saved or loaded, while values
 * saved earlier for a document survive.
 */
using Autodesk.Revit.DB;
using VELDELIA.Settings;
using Xunit;

namespace FABAtool.Tests;

public class SettingsServiceTests
{
    public class ToolSettings
    {
        /// <summary>
        /// With no scope given, the change event reports this property under the User scope.
        /// </summary>
        [VELDELIASetting] public string Theme { get; set; } = "Light";
        /// <summary>
        /// UIState values are reported as UserProject and stored in a file per project.
        /// </summary>
        [VELDELIASetting(SettingScope.UIState)] public string SelectedLevel { get; set; } = "";
        public DocumentSettings Document { get; } = new();
    }

    public class DocumentSettings
    {
        /// <summary>
        /// Persistent values are reported as Project.
        /// </summary>
        [VELDELIASetting(SettingScope.Persistent)] public int Seed { get; set; }
    }

    [Fact]
    public void SaveThenLoad_RoutesEachScopeToItsStore()
    {
        var doc = new Document("Tower");
        var service = new SettingsService();
        var saved = new List<string>();
        // Keys are dotted paths; only the last segment is kept, so the list compares on property
        // names.
        service.SettingsChanged += (_, e) => saved.Add($"{e.Scope}:{e.Key.Split('.').Last()}={e.NewValue}");

        service.Save(doc, new ToolSettings { Theme = "Dark", SelectedLevel = "L2", Document = { Seed = 7 } });

        Assert.Equal(new[] { "User:Theme=Dark", "UserProject:SelectedLevel=L2", "Project:Seed=7" }, saved);
        // The per-project file is named after the project's ProjectInformation UniqueId.
        Assert.True(File.Exists(Path.Combine(TestEnvironment.AppData, "VELDELIA", "Settings", "projects", doc.ProjectInformation.UniqueId + ".json")));
        var loaded = new ToolSettings();
        new SettingsService().Load(doc, loaded);
        Assert.Equal(("Dark", "L2", 7), (loaded.Theme, loaded.SelectedLevel, loaded.Document.Seed));

        // Another project sees the user's value only: the project value lives in the document, the
        // per-project one in a file keyed by the project.
        var other = new ToolSettings();
        new SettingsService().Load(new Document("Tower"), other);
        // Values that are not found keep their defaults, the empty string and 0.
        Assert.Equal(("Dark", "", 0), (other.Theme, other.SelectedLevel, other.Document.Seed));
    }

    [Fact]
    public void WithoutDocument_OnlyUserScopeIsSavedAndLoaded()
    {
        var doc = new Document("Bridge");
        var service = new SettingsService();
        service.Save(doc, new ToolSettings { Theme = "Blue", SelectedLevel = "L9", Document = { Seed = 9 } });
        var saved = new List<SettingScope>();
        // The handler is subscribed after the first save, so only the null-document save is
        // recorded.
        service.SettingsChanged += (_, e) => saved.Add(e.Scope);

        service.Save(null, new ToolSettings { Theme = "Green", SelectedLevel = "L1", Document = { Seed = 1 } });
        var withoutDoc = new ToolSettings();
        // Loading without a document fills only the user-scoped theme.
        service.Load(null, withoutDoc);
        var withDoc = new ToolSettings();
        service.Load(doc, withDoc);

        Assert.Equal(new[] { SettingScope.User }, saved);
        Assert.Equal(("Green", "", 0), (withoutDoc.Theme, withoutDoc.SelectedLevel, withoutDoc.Document.Seed));
        // The document load mixes the new user theme with the per-project and project values from
        // the first save.
        Assert.Equal(("Green", "L9", 9), (withDoc.Theme, withDoc.SelectedLevel, withDoc.Document.Seed));
    }
}
