/*
 * Tests the startup pieces of CyteNor that open no window. These are registering a user through
 * AddUserViewModel and finding them again, the splash view model picking up details retrieved
 * after it was built, ribbon buttons disabled when no licence is granted, command discovery over
 * the built app folder with its access rule, and the update check reporting through UpdateStatus.
 * Non-public App methods are invoked by name through Call, and App fields are set directly as
 * OnIdling would set them.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Xunit;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using CyteNor;
using UserManagement;
using VELDELIA.Infrastructure;
using VELDELIACommandAttributes;
using VersionHandling;

namespace FABAtool.Tests;

/// <summary>
/// CyteNor's startup on the paths that name no WPF type: App's user, licence and ribbon steps are called as OnIdling
/// calls them (OnIdling itself opens the splash first).
/// </summary>
public class CyteNorTests
{
    /// <summary>The command classes built into the app folder: class name -> tool code, access level, tab, panel.</summary>
    private static readonly Dictionary<string, (string, EAccessLevel, string, string)> ExpectedCommands = new()
    {
        ["Command_CreatePattern"] = ("C.001", EAccessLevel.Public, "FABAtool", "Project Utilities"),
        ["Command_QaV_workflow"] = ("C.003", EAccessLevel.Public, "FABAtool", "QAV"),
        ["Command_FlipState"] = ("C.005", EAccessLevel.Public, "FABAtool", "Project Utilities"),
        ["Command_Sheets"] = ("C.007", EAccessLevel.Public, "FABAtool", "Output"),
        ["Command_TypeParameters"] = ("C.009", EAccessLevel.Restricted, "FABAtool", "Project Utilities"),
        ["Command_ExportViews"] = ("C.011", EAccessLevel.Public, "FABAtool", "Output"),
    };

    [Fact]
    public async Task AddUserToApi_sends_what_User_holds_and_the_next_start_finds_the_user_with_those_details()
    {
        var user = new User { UserName = "Ada", Email = "ada@example.test", Company = "Works" };
        user.SetLoginUserId("ada");
        // AddUserToApi reports success by returning true.
        Assert.True(await new AddUserViewModel(user, NullCommandFactory.Instance).AddUserToApi());

        // A fresh App with an empty user stands in for the next startup.
        var app = new App { _user = new User() };
        // The next startup first checks that the login id exists, then fills the empty user from
        // the back end.
        Assert.True(app.CheckUserExistenceAndReturnToSync("ada"));
        Call(app, "RetrieveExistingUserDetailsSync", "ada", app._user);
        Assert.Equal(("Ada", "Works"), (app._user.UserName, app._user.Company));
    }

    [Fact]
    public async Task The_splash_shows_the_user_details_that_arrive_after_it_and_the_running_Revit_version()
    {
        var added = new User { UserName = "Grace", Email = "grace@example.test", Company = "Navy" };
        added.SetLoginUserId("grace");
        await new AddUserViewModel(added, NullCommandFactory.Instance).AddUserToApi();
        // This static value is what the splash is expected to show as the Revit version.
        App._revitVersion = "2024";
        var user = new User();

        // OnIdling's order: the splash is shown for the new user, then the details are retrieved.
        var splash = new StartUpViewModel(user, NullCommandFactory.Instance);
        // The splash was built from the same User object before the details arrived, so it must
        // follow later changes to that object.
        Call(new App(), "RetrieveExistingUserDetailsSync", "grace", user);

        // The display strings carry their labels.
        Assert.Equal(("Username: Grace", "Company: Navy", "Revit 2024"), (splash.UserDisplayUserName, splash.UserDisplayCompany, splash.RevitVersion));
    }

    [Fact]
    public void Ribbon_buttons_are_disabled_while_the_back_end_grants_no_licence()
    {
        var ribbon = new UIControlledApplication(new ControlledApplication());
        // A bare tab and a panel with one button stand in for the real ribbon.
        ribbon.CreateRibbonTab("FABAtool");
        var button = (PushButton)ribbon.CreateRibbonPanel("FABAtool", "Tests")
            .AddItem(new PushButtonData("Command_Sample", "Sample", "Command_Sample.dll", "Sample.Command_Sample"));
        var app = new App { _user = new User() };
        // The test expects the details retrieved for this login to carry no licence.
        Call(app, "RetrieveExistingUserDetailsSync", "ada", app._user);
        ((List<PushButton>)typeof(App).GetField("_ribbonButtons", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(app)!).Add(button);

        // UpdateButtonStates works over the private _ribbonButtons list, to which the button was
        // added above by reflection.
        Call(app, "UpdateButtonStates", app._user);

        Assert.False(button.Enabled);
    }

    [Fact]
    public void Discovery_finds_the_commands_of_the_app_folder_and_the_public_or_allowed_ones_get_a_button()
    {
        // Built command assemblies are looked for in the app-dev output under the repository root.
        var appFolder = Path.Combine(RepoRoot(), "bin", "FABAtool", "app-dev");
        // Both naming patterns count, and names are compared without their extension.
        var built = new[] { "C.*_Command_*.dll", "Command_*.dll" }
            .SelectMany(pattern => Directory.GetFiles(appFolder, pattern))
            .Select(Path.GetFileNameWithoutExtension).ToHashSet();
        // Loading first lets discovery see every command assembly in the folder.
        VELDELIACommandDiscovery.EnsureAllCommandAssembliesLoaded();
        // Only commands from assemblies built into the folder are compared, keyed by class name.
        var found = VELDELIACommandDiscovery.GetAllCommandsWithVELDELIAAttribute()
            .Where(t => built.Contains(t.Assembly.GetName().Name))
            .ToDictionary(t => t.Name, VELDELIACommandDiscovery.GetVELDELIAAttribute);
        var user = new User();
        // The test expects this login to grant no restricted tool code, so the restricted command
        // is left out below.
        Call(new App(), "RetrieveExistingUserDetailsSync", "nobody", user);

        // OnIdling's rule (no debugger attached): public, or the tool code is among the user's allowed ones.
        var registered = found.Where(c => c.Value.AccessLevel == EAccessLevel.Public || user.AllowedToolCodes.Contains(c.Value.ToolCode));

        // Discovery must find exactly the table's commands, with the same attribute values.
        Assert.Equal(ExpectedCommands.OrderBy(c => c.Key),
            found.Select(c => KeyValuePair.Create(c.Key, (c.Value.ToolCode, c.Value.AccessLevel, c.Value.TabName, c.Value.PanelName))).OrderBy(c => c.Key));
        // Only the public commands get a button, which leaves out the restricted
        // Command_TypeParameters.
        Assert.Equal(ExpectedCommands.Where(c => c.Value.Item2 == EAccessLevel.Public).Select(c => c.Key).Order(),
            registered.Select(c => c.Key).Order());
    }

    [Theory]
    [InlineData("{\"manifest_version\": 1, \"latest_version\": \"V26.06.019\"}", "Up to date")]
    [InlineData("{\"manifest_version\": 1}", "Update check failed: Update server returned an unexpected response (no version field).")]
    public async Task Update_check_against_a_manifest_on_this_machine_reports_through_UpdateStatus(string manifest, string status)
    {
        // Port 0 lets the OS pick a free loopback port; the probe is stopped so the HttpListener
        // can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var prefix = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        using var server = new HttpListener { Prefixes = { prefix } };
        server.Start();
        // Serves a single request with the manifest as its body, then closes the response.
        _ = Task.Run(async () =>
        {
            var context = await server.GetContextAsync();
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(manifest));
            context.Response.Close();
        });
        // The update check reads its manifest address from this environment variable.
        Environment.SetEnvironmentVariable("FABATOOL_UPDATE_URL", prefix + "version.json");

        // With a version field the status is Up to date; without one, the check reports a failed
        // update that names the missing field.
        await PluginUpdateHandler.RunUpdateCheck(new UIApplication(new Application()));

        Assert.Equal(status, UpdateStatus.Current.StatusText);
    }

    /// <summary>
    /// Invokes an instance method by name, public or not; a name that is not found throws on the
    /// null-forgiving lookup.
    /// </summary>
    private static void Call(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(target, args);

    private static string RepoRoot()
    {
        var folder = AppContext.BaseDirectory;
        // Walks up from the test binary folder until it reaches the folder holding FABAtool.slnx.
        while (!File.Exists(Path.Combine(folder, "FABAtool.slnx")))
            folder = Path.GetDirectoryName(folder)!;
        return folder;
    }
}
