using System;
using System.IO;

namespace VELDELIA.Shell
{
    /// <summary>
    /// Root-anchored path helpers plus version-marker IO, kept inside the shell so
    /// it never has to reach into the main assembly. The install-root derivation
    /// depends on the shell living at <c>{root}/shell/</c>.
    /// </summary>
    internal static class ShellPaths
    {
        public const string CurrentFile = "current.txt";
        public const string DevVersionMarker = "dev";

        /// <summary>
        /// Installation root — typical
        /// <c>%APPDATA%\Autodesk\Revit\Addins\FABAtool\</c>. Holds the
        /// <c>shell/</c> folder, the <c>app-{version}/</c> folders, and the
        /// <c>current.txt</c> marker.
        /// </summary>
        public static string Root =>
            Path.GetDirectoryName(Path.GetDirectoryName(typeof(ShellPaths).Assembly.Location))
            ?? throw new InvalidOperationException(
                "Shell assembly location is not nested deeply enough to derive Root.");

        /// <summary>Shell folder (this DLL + its CLR dependencies).</summary>
        public static string ShellFolder => Path.Combine(Root, "shell");

        /// <summary>Staging folder where an in-Revit update lands its pending payload.</summary>
        public static string StagingFolder => Path.Combine(Root, "staging");

        /// <summary>
        /// Per-version folder. Always <c>app-{version}/</c>; the bare <c>dev</c>
        /// identifier maps to <c>app-dev/</c>.
        /// </summary>
        public static string AppFolder(string version) => Path.Combine(Root, "app-" + version);

        /// <summary>
        /// Path to the version pointer. Missing or empty file → treated as
        /// <see cref="DevVersionMarker"/> (shell falls back to <c>app-dev/</c>).
        /// </summary>
        public static string CurrentMarker => Path.Combine(Root, CurrentFile);

        /// <summary>
        /// Never throws: a missing, empty, whitespace-only or unreadable marker all return "dev",
        /// and surrounding whitespace is trimmed.
        /// </summary>
        public static string ReadCurrentVersion()
        {
            try
            {
                if (File.Exists(CurrentMarker))
                {
                    string line = File.ReadAllText(CurrentMarker).Trim();
                    if (!string.IsNullOrEmpty(line))
                        return line;
                }
            }
            catch
            {
                // Fall through to the dev fallback.
            }

            return DevVersionMarker;
        }
    }
}
