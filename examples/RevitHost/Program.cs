// Does Revit's part and no more: loads the shell named in the .addin file by path, starts it with
// the session, shuts it down and prints what it answered.
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;

string shellPath = Path.GetFullPath(args.Length > 0 ? args[0] : "bin/FABAtool/shell/VELDELIA.Shell.dll");
Console.WriteLine($"Loading {shellPath}");
var shell = (IExternalApplication)Assembly.LoadFrom(shellPath).CreateInstance("VELDELIA.Shell.ShellApp")!;
var application = new UIControlledApplication(new ControlledApplication { VersionNumber = "2025" });

Console.WriteLine($"OnStartup: {shell.OnStartup(application)}");
Console.WriteLine($"OnShutdown: {shell.OnShutdown(application)}");
