using System;
using System.IO;
using System.Reflection;
using Autodesk.Revit.UI;
using Result = Autodesk.Revit.UI.Result;

namespace VELDELIA.Shell
{
    /// <summary>
    /// External application shell for FABAtool. Stays put at the install-root
    /// `shell/` folder; on each Revit startup it resolves the active version
    /// from `current.txt`, points <see cref="AppDomain.AssemblyResolve"/> at
    /// `app-{version}/`, and hands the rest of the lifecycle off to
    /// `CyteNor.App` loaded from that folder.
    ///
    /// The main assembly's dependencies live in `app-{version}/`, which the
    /// runtime does not probe on its own. Registering an `AssemblyResolve`
    /// handler pointing at the versioned folder lets the CLR find them there.
    /// </summary>
    public class ShellApp : IExternalApplication
    {
        private const string MainAssemblyFileName = "CyteNor.dll";
        private const string MainAppTypeFullName = "CyteNor.App";

        /// <summary>
        /// The shell's <c>AssemblyResolve</c> reads this field at the time of
        /// the resolve call. Initialised to the startup version in <see cref="OnStartup"/>.
        /// </summary>
        private string? _versionedAppFolder;

        private IExternalApplication? _hostedApp;

        public Result OnStartup(UIControlledApplication application)
        {
            try
            {
                // Apply any staged update BEFORE reading the version marker —
                // a pending swap turns this Revit session into the new version.
                ApplyStagedUpdateIfAny();

                // Read after the staged update so that a swap done just now takes effect in this
                // session; a missing or empty marker yields "dev".
                string version = ShellPaths.ReadCurrentVersion();
                _versionedAppFolder = ShellPaths.AppFolder(version);

                if (!Directory.Exists(_versionedAppFolder))
                {
                    TaskDialog.Show(
                        "FABAtool",
                        $"FABAtool installation is incomplete.\n\n" +
                        $"Expected app folder not found:\n" +
                        $"{_versionedAppFolder}\n\n" +
                        $"Please run the FABAtool installer again.");
                    return Result.Failed;
                }

                // Registered only after the folder check, so a failed startup leaves no handler;
                // the handler reads _versionedAppFolder when a resolve happens.
                AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;

                string mainPath = Path.Combine(_versionedAppFolder, MainAssemblyFileName);
                if (!File.Exists(mainPath))
                {
                    TaskDialog.Show("FABAtool", $"FABAtool main assembly missing:\n{mainPath}");
                    return Result.Failed;
                }

                // Load the main assembly, then pre-load its supporting
                // dependencies from the versioned folder so subsequent type
                // loads bind to the right files.
                Assembly mainAssembly = Assembly.LoadFrom(mainPath);

                // Load failures are ignored per dependency; a file absent here is still resolved
                // later by OnAssemblyResolve if it appears.
                string[] supportingAssemblies = new[] { "FABAstyles" };
                foreach (string depName in supportingAssemblies)
                {
                    try
                    {
                        string depPath = Path.Combine(_versionedAppFolder, depName + ".dll");
                        if (File.Exists(depPath))
                        {
                            Assembly.LoadFrom(depPath);
                        }
                    }
                    catch
                    {
                        // Missing dependency here will be caught by AssemblyResolve
                        // when the main app tries to use it.
                    }
                }

                // throwOnError makes a missing type land in the outer catch and show the error
                // dialog instead of returning null.
                Type appType = mainAssembly.GetType(MainAppTypeFullName, throwOnError: true)!;
                _hostedApp = (IExternalApplication)Activator.CreateInstance(appType)!;
                // The hosted app's result becomes the shell's result, and the instance is kept so
                // OnShutdown can forward to it.
                return _hostedApp.OnStartup(application);
            }
            catch (Exception ex)
            {
                TaskDialog.Show(
                    "FABAtool — shell startup error",
                    $"{ex.GetType().Name}: {ex.Message}\n\n{ex.StackTrace}");
                return Result.Failed;
            }
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            try
            {
                // If startup never created the hosted app, shutdown reports success.
                return _hostedApp?.OnShutdown(application) ?? Result.Succeeded;
            }
            catch
            {
                return Result.Failed;
            }
        }

        /// <summary>
        /// When the CLR can't find an assembly under its default probe paths, try
        /// the active versioned app folder. Reads <c>_versionedAppFolder</c> at
        /// call time.
        /// </summary>
        private Assembly? OnAssemblyResolve(object? sender, ResolveEventArgs args)
        {
            // Returns null before OnStartup has set the folder, so resolves raised that early fall
            // back to the runtime's default failure.
            if (_versionedAppFolder == null) return null;

            // Only the simple name is used; version, culture and public key token are ignored, so
            // any file with a matching name in the versioned folder is accepted.
            string name = new AssemblyName(args.Name).Name ?? string.Empty;
            if (string.IsNullOrEmpty(name)) return null;

            string candidate = Path.Combine(_versionedAppFolder, name + ".dll");
            if (File.Exists(candidate))
            {
                try
                {
                    return Assembly.LoadFrom(candidate);
                }
                catch
                {
                    // Fall through to null — CLR will use default behaviour.
                }
            }
            return null;
        }

        /// <summary>
        /// Called at the top of <see cref="OnStartup"/>. If a previous in-Revit
        /// install dropped a verified folder swap, move it into place as the
        /// active version and update <c>current.txt</c>.
        /// </summary>
        private static void ApplyStagedUpdateIfAny()
        {
            string pending;
            // Deriving the path can throw when Root cannot be computed; in that case no update is
            // attempted.
            try { pending = Path.Combine(ShellPaths.StagingFolder, "pending"); }
            catch { return; }

            if (!Directory.Exists(pending))
                return;

            try
            {
                string versionMarker = Path.Combine(pending, "__version__");
                if (!File.Exists(versionMarker))
                    throw new InvalidDataException("Staged update is missing the __version__ marker.");

                string newVersion = File.ReadAllText(versionMarker).Trim();
                if (string.IsNullOrEmpty(newVersion))
                    throw new InvalidDataException("__version__ marker is empty.");

                string currentVersion = ShellPaths.ReadCurrentVersion();
                // Ordinal comparison, so "1.2" and "1.2.0" count as different versions and would
                // trigger a swap.
                if (string.Equals(newVersion, currentVersion, StringComparison.Ordinal))
                {
                    // Already on this version. Drop the staging folder so the
                    // next install can proceed.
                    Directory.Delete(pending, recursive: true);
                    return;
                }

                string newAppFolder = ShellPaths.AppFolder(newVersion);
                if (Directory.Exists(newAppFolder))
                {
                    // Defensive: if an old <app-{newVersion}> exists for some
                    // reason, replace it. The staging folder is the verified
                    // source of truth.
                    Directory.Delete(newAppFolder, recursive: true);
                }

                // The move happens only after the old app folder is gone, because Directory.Move
                // fails when the destination already exists.
                Directory.Move(pending, newAppFolder);

                // Remove the version marker so the installed folder doesn't carry a stray file. It
                // goes only after the move, so a failed move leaves the staged update to be retried.
                try { File.Delete(Path.Combine(newAppFolder, "__version__")); } catch { /* non-fatal */ }

                // The marker is written to a temporary file and then moved into place, so the
                // marker itself is never left half-written.
                string tempMarker = ShellPaths.CurrentMarker + ".tmp";
                File.WriteAllText(tempMarker, newVersion);
                if (File.Exists(ShellPaths.CurrentMarker))
                    File.Delete(ShellPaths.CurrentMarker);
                File.Move(tempMarker, ShellPaths.CurrentMarker);

                // The outgoing version is kept alongside the new one; every other app-* folder
                // under the root is deleted.
                PruneOldAppFolders(new[] { newVersion, currentVersion });
            }
            catch
            {
                // Best effort — never block startup. Worst case, the staged folder
                // sits there until the next startup retries.
            }
        }

        /// <summary>
        /// Delete <c>app-*</c> folders that aren't the version we just switched
        /// to and weren't the previous-current version. Keeps disk usage flat.
        /// </summary>
        private static void PruneOldAppFolders(string[] keep)
        {
            string root;
            // Root can throw; pruning is skipped rather than failing the update.
            try { root = ShellPaths.Root; }
            catch { return; }

            if (!Directory.Exists(root)) return;

            // The "app-*" pattern is matched by the file system, so the prefix check below is a
            // guard and the name is normally cut after its first four characters, e.g. "app-2.1"
            // gives "2.1".
            foreach (string appFolder in Directory.GetDirectories(root, "app-*"))
            {
                string name = Path.GetFileName(appFolder);
                if (name == null) continue;

                string ver = name.StartsWith("app-", StringComparison.Ordinal)
                    ? name.Substring(4) : name;

                bool isKept = false;
                foreach (string k in keep)
                {
                    if (string.Equals(k, ver, StringComparison.Ordinal))
                    {
                        isKept = true;
                        break;
                    }
                }

                if (!isKept)
                {
                    try { Directory.Delete(appFolder, recursive: true); }
                    catch { /* best effort */ }
                }
            }
        }
    }
}
