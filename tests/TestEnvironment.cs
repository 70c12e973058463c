using System.Runtime.CompilerServices;

// Revit runs add-in code on one thread; so do the tests (the session-wide schema registry and the process environment are shared).
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FABAtool.Tests;

/// <summary>Points the application-data folder at a fresh temporary folder, so no test writes outside it.</summary>
internal static class TestEnvironment
{
    public static string AppData { get; private set; } = "";

    [ModuleInitializer]
    internal static void Initialize()
    {
        var root = Path.Combine(Path.GetTempPath(), "FABAtool.Tests", Guid.NewGuid().ToString("N"));
        AppData = Path.Combine(root, ".config");
        Directory.CreateDirectory(AppData);
        Environment.SetEnvironmentVariable("HOME", root);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
    }

    /// <summary>A new empty folder under the test root.</summary>
    public static string NewFolder(string name = "work")
    {
        var path = Path.Combine(Path.GetDirectoryName(AppData)!, name + "-" + Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(path);
        return path;
    }
}
