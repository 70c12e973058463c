// Does Revit's part and no more: loads the shell named in the .addin file by path, starts it with
// the session, raises the start-up events, prints the ribbon it was given, then shuts it down.
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        string shellPath = Path.GetFullPath(args.Length > 0 ? args[0] : "bin/FABAtool/shell/VELDELIA.Shell.dll");
        Console.WriteLine($"Loading {shellPath}");
        var shell = (IExternalApplication)Assembly.LoadFrom(shellPath).CreateInstance("VELDELIA.Shell.ShellApp")!;
        var application = new UIControlledApplication(new ControlledApplication { VersionNumber = "2025" });

        Console.WriteLine($"OnStartup: {shell.OnStartup(application)}");
        application.ControlledApplication.RaiseApplicationInitialized();
        var session = new UIApplication(new Application { LoginUserId = "example.user" })
        {
            ActiveUIDocument = new UIDocument(new Document("Example", Path.Combine(Path.GetTempPath(), "Example.rvt")))
        };
        try { application.RaiseIdling(session); }
        catch (Exception ex) { Console.WriteLine($"Startup stopped in the first Idling: {ex.GetType().Name}: {ex.Message}"); }

        Console.WriteLine("Ribbon (tab | panel | button | enabled):");
        foreach (var (tab, panels) in application.RibbonTabs)
            foreach (var panel in panels)
                foreach (var item in panel.GetItems())
                    Console.WriteLine($"  {tab} | {panel.Name} | {item.ItemText} | {item.Enabled}");
        if (application.RibbonTabs.Count == 0)
            Console.WriteLine("  (none: startup stopped before the ribbon was built, see above)");
        Console.WriteLine($"OnShutdown: {shell.OnShutdown(application)}");
    }
}
