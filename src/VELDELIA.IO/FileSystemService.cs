/*
 * Creates dated, numbered export folders, builds timestamped file names and opens paths in
 * Explorer. CreateExportFolder cleans the label, then asks NextSequence for a number by scanning
 * the base folder's existing subfolders that share today's date and label. This means each new
 * folder continues the numbering already on disk. RevealInExplorer ignores any failure to launch
 * Explorer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using FenroVo;

namespace VELDELIA.IO;

public interface IFileSystemService
{
    string CreateExportFolder(string baseFolder, string label = "Export");
    string TimestampedFileName(string baseName, string extension);
    void RevealInExplorer(string path);
}

public class FileSystemService : IFileSystemService
{
    public string CreateExportFolder(string baseFolder, string label = "Export")
    {
        if (string.IsNullOrWhiteSpace(baseFolder))
        {
            throw new ArgumentException("Base folder must be provided.", nameof(baseFolder));
        }

        // The base folder must exist before NextSequence enumerates it, and CreateDirectory does
        // nothing when it already exists.
        Directory.CreateDirectory(baseFolder);

        var date = DateTime.Now.ToString("yyyy.MM.dd");
        var safeLabel = string.IsNullOrWhiteSpace(label) ? "Export" : Sanitize(label);
        var next = NextSequence(baseFolder, date, safeLabel);

        // If folders numbered 001 and 004 already exist for this date and label, the new one gets
        // 005. D3 pads to three digits, but numbers above 999 simply grow wider.
        var folderName = $"{date} {safeLabel} {next:D3}";
        var fullPath = Path.Combine(baseFolder, folderName);
        Directory.CreateDirectory(fullPath);
        return fullPath;
    }

    public string TimestampedFileName(string baseName, string extension)
    {
        // Both "csv" and ".csv" become ".csv".
        var normalizedExt = extension.StartsWith('.') ? extension : "." + extension;
        return baseName + "_" + FenroVo.DateClass.Timestamp() + normalizedExt;
    }

    public void RevealInExplorer(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        try
        {
            if (Directory.Exists(path))
            {
                Process.Start(new ProcessStartInfo("explorer.exe", $"\"{path}\"") { UseShellExecute = true });
            }
            else if (File.Exists(path))
            {
                // The /select switch opens the file's parent folder with the file highlighted. A
                // path that is neither a directory nor a file is ignored.
                Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{path}\"") { UseShellExecute = true });
            }
        }
        catch
        {
            // Reveal is best-effort. Never fail the calling operation because Explorer refused to open.
        }
    }

    private static int NextSequence(string baseFolder, string date, string label)
    {
        // Escape makes the date and label match literally. IgnoreCase also counts folders whose
        // names differ only in case.
        var pattern = new Regex(
            "^" + Regex.Escape(date + " " + label + " ") + @"(\d+)$",
            RegexOptions.IgnoreCase);

        var max = 0;
        foreach (var subDir in Directory.EnumerateDirectories(baseFolder))
        {
            var name = Path.GetFileName(subDir);
            var match = pattern.Match(name);
            // TryParse rejects digit runs too large for an int, so those folders are skipped.
            if (match.Success && int.TryParse(match.Groups[1].Value, out var n))
            {
                if (n > max)
                {
                    max = n;
                }
            }
        }

        return max + 1;
    }

    private static string Sanitize(string label)
    {
        foreach (var invalid in Path.GetInvalidFileNameChars())
        {
            label = label.Replace(invalid, '_');
        }

        return label.Trim();
    }
}
