/*
 * Starts the shell add-in from a copy placed under a temporary install root and checks its startup
 * against the layout found there. current.txt names the active version, app-<version> folders hold
 * installed builds, and staging/pending holds an update with a __version__ file. Start loads the
 * copy into its own AssemblyLoadContext, calls OnStartup and captures the console output that
 * carries the task dialog text.
 */
using System.Runtime.Loader;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using Xunit;

namespace FABAtool.Tests;

/// <summary>
/// Start swaps the process-wide Console.Out, so these tests must not run alongside others.
/// </summary>
[CollectionDefinition(nameof(ShellAppTests), DisableParallelization = true)]
public class ShellAppCollection { }

/// <summary>
/// The shell finds its install root from its own file, so each test copies the built shell into
/// {root}/shell/ and loads it from there. Runs alone: it reads the task dialogs off the console.
/// </summary>
[Collection(nameof(ShellAppTests))]
public class ShellAppTests
{
    [Fact]
    public void OnStartup_AppliesStagedUpdate_ThenReportsMissingMainAssembly()
    {
        var root = TestEnvironment.NewFolder("install");
        File.WriteAllText(Path.Combine(root, "current.txt"), "26.05.001");
        Directory.CreateDirectory(Path.Combine(root, "app-26.04.001"));
        Directory.CreateDirectory(Path.Combine(root, "app-26.05.001"));
        var pending = Directory.CreateDirectory(Path.Combine(root, "staging", "pending")).FullName;
        // The trailing newline is expected to be trimmed, since current.txt later holds the
        // version without it.
        File.WriteAllText(Path.Combine(pending, "__version__"), "26.06.019\n");
        File.WriteAllText(Path.Combine(pending, "payload.txt"), "new");

        var (result, dialog) = Start(root);

        var app = Path.Combine(root, "app-26.06.019");
        // The pending folder's content becomes the new app folder, without the __version__ file.
        Assert.Equal(new[] { "payload.txt" }, Directory.GetFiles(app).Select(Path.GetFileName));
        Assert.False(Directory.Exists(pending));
        Assert.Equal("26.06.019", File.ReadAllText(Path.Combine(root, "current.txt")));
        // Only the previous and the new app folders remain; the oldest is removed.
        Assert.Equal(new[] { "app-26.05.001", "app-26.06.019" }, Directory.GetDirectories(root, "app-*").Select(Path.GetFileName).Order());
        // Startup still fails because the new folder has no CyteNor.dll to load.
        Assert.Equal(Result.Failed, result);
        Assert.Contains("main assembly missing", dialog);
        Assert.Contains(Path.Combine(app, "CyteNor.dll"), dialog);
    }

    [Fact]
    public void OnStartup_WhenTheStagedUpdateCannotBeMoved_KeepsItForTheNextStartup()
    {
        var root = TestEnvironment.NewFolder("install");
        File.WriteAllText(Path.Combine(root, "current.txt"), "26.05.001");
        Directory.CreateDirectory(Path.Combine(root, "app-26.05.001"));
        // A file with the target folder's name stands in the way of the move.
        File.WriteAllText(Path.Combine(root, "app-26.06.019"), "in the way of the move");
        var pending = Directory.CreateDirectory(Path.Combine(root, "staging", "pending")).FullName;
        File.WriteAllText(Path.Combine(pending, "__version__"), "26.06.019");

        Start(root);

        // The staged update is left intact and current.txt keeps the old version, so the next
        // startup can try again.
        Assert.Equal("26.06.019", File.ReadAllText(Path.Combine(pending, "__version__")));
        Assert.Equal("26.05.001", File.ReadAllText(Path.Combine(root, "current.txt")));
    }

    [Fact]
    public void OnStartup_WithoutAppFolder_AnswersFailed()
    {
        var root = TestEnvironment.NewFolder("install");

        var (result, dialog) = Start(root);

        Assert.Equal(Result.Failed, result);
        Assert.Contains("installation is incomplete", dialog);
        // With no current.txt and no app folders, the dialog points at the app-dev folder.
        Assert.Contains(Path.Combine(root, "app-dev"), dialog);
    }

    private static (Result, string) Start(string root)
    {
        var shellDll = Path.Combine(Directory.CreateDirectory(Path.Combine(root, "shell")).FullName, "VELDELIA.Shell.dll");
        File.Copy(typeof(VELDELIA.Shell.ShellApp).Assembly.Location, shellDll);
        // A separate load context loads the copied file itself rather than resolving to the test's
        // own reference to the same assembly.
        var shell = (IExternalApplication)new AssemblyLoadContext(root).LoadFromAssemblyPath(shellDll).CreateInstance("VELDELIA.Shell.ShellApp")!;
        var console = Console.Out;
        var output = new StringWriter();
        // Console output is captured only for the duration of OnStartup.
        Console.SetOut(output);
        try
        {
            return (shell.OnStartup(new UIControlledApplication(new ControlledApplication())), output.ToString());
        }
        finally
        {
            // Restoring in finally gives the console back even if startup throws.
            Console.SetOut(console);
        }
    }
}
