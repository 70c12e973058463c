using System;

namespace AssemblyLoaders;

public static class DynamicAssemblyLoader
{
    public static void LoadRevitAssemblies(string VersionNumber)
    {
        // Errors only reach the console; callers get no signal that loading failed.
        try
        {
            // Specify the directory where the .dll files are located
            string directory = @"C:\Program Files\Autodesk\Revit " + VersionNumber;

            // Path to the first assembly
            string firstAssemblyPath = System.IO.Path.Combine(directory, "RevitAPI.dll");
            
            // Path to the second assembly
            string secondAssemblyPath = System.IO.Path.Combine(directory, "RevitAPIUI.dll");

            // Load both assemblies
            System.Reflection.Assembly.LoadFrom(firstAssemblyPath);
            // LoadFrom throws if either file is missing, so the first assembly can already be
            // loaded when the second fails; nothing is unloaded on failure.
            System.Reflection.Assembly.LoadFrom(secondAssemblyPath);
        }
        catch (Exception ex)
        {
            // Handle potential errors
            Console.WriteLine(ex.Message);
        }
    }
}
