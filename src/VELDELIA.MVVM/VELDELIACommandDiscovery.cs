using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace VELDELIACommandAttributes
{
    /// <summary>
    /// Finds the commands marked with VELDELIACommandAttribute in the loaded assemblies.
    /// </summary>
    public static class VELDELIACommandDiscovery
    {
        /// <summary>
        /// Loads the command assemblies that sit beside this one and are not loaded yet; a file that fails to
        /// load is skipped.
        /// </summary>
        public static void EnsureAllCommandAssembliesLoaded()
        {
            var folder = Path.GetDirectoryName(typeof(VELDELIACommandDiscovery).Assembly.Location);
            var loaded = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetName().Name)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            var dlls = new[] { "C.*_Command_*.dll", "Command_*.dll" }
                .SelectMany(pattern => Directory.GetFiles(folder, pattern))
                .Distinct();
            foreach (var dll in dlls.Where(d => !loaded.Contains(Path.GetFileNameWithoutExtension(d))))
            {
                try { Assembly.LoadFrom(dll); }
                catch (Exception ex) { Console.WriteLine($"❌ Failed to load {dll}: {ex.Message}"); }
            }
        }

        /// <summary>
        /// Every concrete class carrying the attribute, ordered by full name.
        /// </summary>
        public static IEnumerable<Type> GetAllCommandsWithVELDELIAAttribute() =>
            AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(LoadableTypes)
                .Where(t => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(VELDELIACommandAttribute), false))
                .OrderBy(t => t.FullName, StringComparer.Ordinal)
                .ToList();

        public static VELDELIACommandAttribute GetVELDELIAAttribute(Type commandType) =>
            commandType.GetCustomAttribute<VELDELIACommandAttribute>();

        /// <summary>
        /// An assembly whose types partly fail to load still yields the ones that did.
        /// </summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null); }
        }
    }
}
