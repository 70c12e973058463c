using System;
using System.IO;
using System.Text.RegularExpressions;
using VELDELIARevitElement;

namespace VELDELIA.RevitServices
{
    /// <summary>
    /// Resolves the naming-template tokens the user typed against a view's actual properties.
    /// Supported tokens (case-insensitive): {Name}, {ViewName} (synonym), {Type}, {ViewType} (synonym), {Scale}, {Project}, {ProjectName} (synonym), {Today}, {Doc}, {DocTitle} (synonym).
    /// Anything else is passed through verbatim. Recognised tokens with empty values leave the surrounding separators as the user typed them.
    /// </summary>
    public static class ViewFilenameFormatter
    {
        public static string Resolve(string template, VELDELIARevitView view, Autodesk.Revit.DB.Document doc)
        {
            // A blank template falls back to the view name alone.
            if (string.IsNullOrWhiteSpace(template)) template = "{Name}";

            var project = doc?.ProjectInformation?.Name ?? string.Empty;
            var docTitle = doc?.Title ?? string.Empty;
            var today = DateTime.Now.ToString("yyyy-MM-dd");

            var resolved = template;
            // Order matters: "{Name}" is replaced before "{ViewName}", but the regex only matches
            // the full braced token, so the names do not overlap.
            resolved = ReplaceToken(resolved, "Name", view.Name);
            resolved = ReplaceToken(resolved, "ViewName", view.Name);
            resolved = ReplaceToken(resolved, "Type", view.ViewType);
            resolved = ReplaceToken(resolved, "ViewType", view.ViewType);
            resolved = ReplaceToken(resolved, "Scale", view.Scale);
            resolved = ReplaceToken(resolved, "Project", project);
            resolved = ReplaceToken(resolved, "ProjectName", project);
            resolved = ReplaceToken(resolved, "Today", today);
            resolved = ReplaceToken(resolved, "Doc", docTitle);
            resolved = ReplaceToken(resolved, "DocTitle", docTitle);

            return Sanitize(resolved);
        }

        /// <summary>
        /// Resolves the same token set used by <see cref="Resolve"/> but without a target view.
        /// Useful for filename templates where the target is a combined batch file (CombinedPdfFilename) and no
        /// per-view {Name} should appear in the output.
        /// </summary>
        public static string ResolveBatch(string template, Autodesk.Revit.DB.Document doc)
        {
            // A blank batch template becomes project name plus date, for example "Tower
            // 2024-05-01".
            if (string.IsNullOrWhiteSpace(template)) template = "{Project} {Today}";

            var project = doc?.ProjectInformation?.Name ?? string.Empty;
            var docTitle = doc?.Title ?? string.Empty;
            var today = DateTime.Now.ToString("yyyy-MM-dd");

            var resolved = template;
            resolved = ReplaceToken(resolved, "Project", project);
            resolved = ReplaceToken(resolved, "ProjectName", project);
            resolved = ReplaceToken(resolved, "Today", today);
            resolved = ReplaceToken(resolved, "Doc", docTitle);
            resolved = ReplaceToken(resolved, "DocTitle", docTitle);
            // If a view-specific token has been left in the template, drop it gracefully so the file still has
            // something sane to fall back to. Otherwise Revit writes a literal "{Name}" into the filename.
            resolved = ReplaceToken(resolved, "Name", string.Empty);
            resolved = ReplaceToken(resolved, "ViewName", string.Empty);
            resolved = ReplaceToken(resolved, "Type", string.Empty);
            resolved = ReplaceToken(resolved, "ViewType", string.Empty);
            resolved = ReplaceToken(resolved, "Scale", string.Empty);

            return Sanitize(resolved);
        }

        private static string ReplaceToken(string source, string token, string value)
        {
            var pattern = Regex.Escape("{" + token + "}");
            // The escaped pattern matches literal braces; IgnoreCase makes "{name}" and "{NAME}"
            // both resolve. The value is inserted literally, so a '$' in it stays a '$'.
            return Regex.Replace(source, pattern, _ => value ?? string.Empty, RegexOptions.IgnoreCase);
        }

        private static readonly Regex _invalidFileChars = new Regex(
            "[" + Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]",
            RegexOptions.Compiled);

        private static string Sanitize(string name)
        {
            var cleaned = _invalidFileChars.Replace(name ?? string.Empty, "_").Trim();
            // Every invalid character becomes "_"; if the result is empty or only whitespace,
            // "View" is used so a file name always exists.
            return string.IsNullOrWhiteSpace(cleaned) ? "View" : cleaned;
        }
    }
}
