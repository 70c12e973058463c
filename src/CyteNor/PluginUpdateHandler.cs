/*
 * Checks for a newer plugin build and, when one exists or a shipped Revit year has no shell DLL
 * yet, downloads the installer zip and extracts each year's slice into per-user folders.
 * RunUpdateCheck stores the Revit application, runs one reported check, and then starts a silent
 * 30-minute timer. Manual requests also run the reported check. RunCheckOnce prunes stale year
 * folders, builds a plan of (year, mode) pairs, downloads once, and then either stages the update
 * or builds the whole layout and add-in manifest for each year. The temporary zip is deleted
 * afterwards. Results go to the shared UpdateStatus and, when the running year was updated, to a
 * restart dialog.
 */
using Autodesk.Revit.UI;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using VersionHandling;

namespace CyteNor
{
    /// <summary>
    /// Checks for plugin updates, downloads the installer package and stages the
    /// payload for every installed Revit year that ships with the plugin. Years
    /// without a shell DLL are set up from scratch (catch-up), others get the new
    /// version staged for the next Revit start.
    /// </summary>
    internal static class PluginUpdateHandler
    {
        // Background re-check cadence.
        private static readonly TimeSpan PreFetchInterval = TimeSpan.FromMinutes(30);

        // Revit years the package contains a payload for.
        private static readonly HashSet<string> ShippedYears = new HashSet<string>(StringComparer.Ordinal) { "2025", "2026" };

        /// <summary>
        /// The static reference keeps the timer alive between ticks. The null test in
        /// RunUpdateCheck makes sure only one timer is created.
        /// </summary>
        private static Timer _preFetchTimer;
        /// <summary>
        /// Set by RunUpdateCheck. RunCheckOnce does nothing while this is null and reads the
        /// running Revit year from it.
        /// </summary>
        private static UIApplication _uiApp;
        /// <summary>
        /// Stops a repeated RunUpdateCheck call from subscribing to ManualCheckRequested a second
        /// time, which would start two checks per request.
        /// </summary>
        private static bool _manualCheckHandlerWired;

        /// <summary>
        /// Update applies when the year already has a shell DLL: the payload goes to
        /// staging/pending. CatchUp applies when the shell is missing: the year gets the shell, the
        /// app folder, current.txt and an add-in manifest.
        /// </summary>
        private enum YearMode
        {
            Update = 0,
            CatchUp = 1,
        }

        // ---------- root paths ----------
        private static string AppDataRoot()
        {
            // Every year's data lives under the per-user roaming application-data folder. For
            // example, YearRoot("2025") is <AppData>\FABAtool\2025, and its shell and staging
            // folders sit inside it.
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "FABAtool");
        }
        private static string YearRoot(string year)            { return Path.Combine(AppDataRoot(), year); }
        private static string ShellFolder(string year)         { return Path.Combine(YearRoot(year), "shell"); }
        private static string StagingFolder(string year)       { return Path.Combine(YearRoot(year), "staging"); }
        /// <summary>
        /// This is the per-user Revit add-ins folder for the given year. SetUpNewYearAsync writes
        /// the manifest here, and PruneStaleYearFolders keeps a year folder while this file exists.
        /// </summary>
        private static string AddinPath(string year)
        {
            string addinsFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Autodesk", "Revit", "Addins", year);
            return Path.Combine(addinsFolder, "FABAtool.addin");
        }

        // ---------- main entry ----------

        /// <summary>
        /// Runs the first update check, wires the manual check request and
        /// starts the periodic background check.
        /// </summary>
        public static async Task RunUpdateCheck(UIApplication uiApp)
        {
            // Stored before the first check because RunCheckOnce, the timer callback and the
            // manual-check handler all read it.
            _uiApp = uiApp;

            if (!_manualCheckHandlerWired)
            {
                _manualCheckHandlerWired = true;
                // Manual checks pass initial: true, so they report progress and errors like the
                // startup check. The task is discarded, so the event raiser does not wait for it.
                UpdateStatus.Current.ManualCheckRequested += () =>
                {
                    _ = RunCheckOnce(initial: true);
                };
            }

            // The first check is awaited, so the timer below only starts after it has finished.
            await RunCheckOnce(initial: true);

            if (_preFetchTimer == null)
            {
                // The first tick comes one interval after creation, then one every 30 minutes.
                // Background runs pass initial: false, so they change no status and show no
                // dialogs.
                _preFetchTimer = new Timer(cb => _ = RunCheckOnce(initial: false),
                                           null, PreFetchInterval, PreFetchInterval);
            }
        }

        private static async Task RunCheckOnce(bool initial)
        {
            if (_uiApp == null) return;

            // The initial flag decides every status call in this method. Silent background runs
            // still download and stage, but they report nothing.
            if (initial)
            {
                UpdateStatus.Current.Begin();
            }

            UpdateChecker.UpdateCheckResult result;
            try
            {
                result = await UpdateChecker.CheckForUpdatesAsync();
            }
            catch (Exception ex)
            {
                if (initial)
                {
                    UpdateStatus.Current.MarkError(ex.Message);
                }
                return;
            }

            if (result.IsError)
            {
                if (initial)
                {
                    UpdateStatus.Current.MarkError(result.ErrorMessage ?? "Unknown error");
                }
                return;
            }

            // The running year is the source of the shell DLL copied during catch-up, and it
            // decides whether a restart prompt is shown.
            string runningYear = _uiApp.Application.VersionNumber;

            // Pruning runs before the plan is built, and only after a successful check.
            PruneStaleYearFolders();

            List<(string Year, YearMode Mode)> yearsToProcess = ComputeYearsToProcess(result);
            // The plan is empty when no shipped year is installed, or when every installed shipped
            // year has a shell and no update is available. In that case nothing is downloaded.
            if (yearsToProcess.Count == 0)
            {
                if (initial)
                {
                    UpdateStatus.Current.MarkUpToDate();
                }
                return;
            }

            string downloadedZip = null;
            try
            {
                if (initial)
                {
                    UpdateStatus.Current.BeginDownload(result.LatestVersion);
                }

                // A fresh GUID per run keeps a manual check and a timer tick from writing the same
                // temp file.
                downloadedZip = Path.Combine(Path.GetTempPath(), $"VELDELIAInstaller_{Guid.NewGuid():N}.zip");
                try
                {
                    await DownloadWithProgressAsync(result.DownloadUrl, downloadedZip, initial);
                }
                catch (Exception ex)
                {
                    if (initial)
                    {
                        UpdateStatus.Current.MarkError(ex.Message);
                    }
                    // This return still passes through the finally block below, which removes a
                    // partly written zip.
                    return;
                }

                bool anyStaged = false;
                foreach (var (year, mode) in yearsToProcess)
                {
                    try
                    {
                        // Catch-up builds a complete layout for a year that has never been set up,
                        // and tells the user which year was configured.
                        if (mode == YearMode.CatchUp)
                        {
                            await SetUpNewYearAsync(year, result.LatestVersion, downloadedZip, runningYear);
                            ShowCatchUpNotification(year, result.LatestVersion);
                            anyStaged = true;
                            continue;
                        }

                        if (mode == YearMode.Update)
                        {
                            StageUpdate(year, result.LatestVersion, downloadedZip);
                            anyStaged = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The first failing year stops the loop. Years processed earlier stay
                        // staged, later years are skipped, and the finally block still deletes the
                        // zip.
                        if (initial)
                        {
                            UpdateStatus.Current.MarkError(year + ": " + ex.Message);
                        }
                        return;
                    }
                }

                if (initial)
                {
                    if (anyStaged)
                    {
                        UpdateStatus.Current.MarkDownloadComplete(result.LatestVersion);
                    }
                    else
                    {
                        UpdateStatus.Current.MarkUpToDate();
                    }
                }

                // The restart prompt needs an Update entry for the year Revit is running. Catch-up
                // of another year does not need this instance to restart.
                if (initial && anyStaged && DidStageRunningYear(yearsToProcess, runningYear))
                {
                    ShowRestartPrompt(result.LatestVersion);
                }
            }
            finally
            {
                // Runs on every exit once the temp path has been chosen. A failed delete is
                // ignored so that cleanup never replaces the real outcome.
                if (downloadedZip != null && File.Exists(downloadedZip))
                {
                    try
                    {
                        File.Delete(downloadedZip);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Only shipped years that are also installed are considered. A year without a shell gets
        /// CatchUp even when no update is available. For example, with 2025 and 2026 installed, a
        /// shell only in 2025, and an update available, the plan is (2025, Update) and (2026,
        /// CatchUp). With no update available, it is just (2026, CatchUp).
        /// </summary>
        private static List<(string Year, YearMode Mode)> ComputeYearsToProcess(UpdateChecker.UpdateCheckResult result)
        {
            var plan = new List<(string Year, YearMode Mode)>();
            List<string> installedYears = DetectInstalledRevitYears();

            foreach (string year in ShippedYears)
            {
                if (!installedYears.Contains(year))
                    continue;

                if (!File.Exists(Path.Combine(ShellFolder(year), "VELDELIA.Shell.dll")))
                {
                    plan.Add((year, YearMode.CatchUp));
                }
                else if (result.IsUpdateAvailable)
                {
                    plan.Add((year, YearMode.Update));
                }
            }

            return plan;
        }

        /// <summary>
        /// Deletes every subfolder of the root whose name is neither an installed Revit year nor a
        /// year with an add-in manifest. For example, a 2023 folder is removed once Revit 2023 is
        /// gone and Addins\2023 holds no manifest. Any failure is ignored.
        /// </summary>
        private static void PruneStaleYearFolders()
        {
            try
            {
                string root = AppDataRoot();
                if (!Directory.Exists(root))
                    return;

                var installedYears = new HashSet<string>(DetectInstalledRevitYears(), StringComparer.Ordinal);

                foreach (string folder in Directory.GetDirectories(root))
                {
                    string name = Path.GetFileName(folder);
                    if (string.IsNullOrEmpty(name) || installedYears.Contains(name) || File.Exists(AddinPath(name)))
                        continue;

                    try
                    {
                        Directory.Delete(folder, true);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The files are extracted into pending.tmp first and then moved to pending, so pending
        /// only appears once the extraction is complete. A leftover temp folder from an interrupted
        /// run is cleared first.
        /// </summary>
        private static void StageUpdate(string year, string version, string fullZip)
        {
            string stagingFolder = StagingFolder(year);
            Directory.CreateDirectory(stagingFolder);

            string tempFolder = Path.Combine(stagingFolder, "pending.tmp");
            string pendingFolder = Path.Combine(stagingFolder, "pending");

            if (Directory.Exists(tempFolder))
            {
                Directory.Delete(tempFolder, true);
            }

            ExtractYearSliceTo(fullZip, year, version, tempFolder);

            // Directory.Move fails when the target exists, so an older staged version is removed
            // before the new one takes its place.
            if (Directory.Exists(pendingFolder))
            {
                Directory.Delete(pendingFolder, true);
            }

            Directory.Move(tempFolder, pendingFolder);
        }

        /// <summary>
        /// Builds a year from nothing. It copies the running year's shell DLL, extracts this year's
        /// slice into app-&lt;version&gt;, records the version in current.txt, and then writes the
        /// manifest that points Revit at the copied shell. Despite the async signature, all of this
        /// work completes synchronously.
        /// </summary>
        private static async Task SetUpNewYearAsync(string year, string version, string fullZip, string runningYear)
        {
            string yearRoot = YearRoot(year);
            string shellFolder = ShellFolder(year);
            string appFolder = Path.Combine(yearRoot, "app-" + version);
            string currentFile = Path.Combine(yearRoot, "current.txt");
            string addinPath = AddinPath(year);
            string addinFolder = Path.GetDirectoryName(addinPath);

            Directory.CreateDirectory(shellFolder);
            Directory.CreateDirectory(addinFolder);

            string sourceShell = Path.Combine(ShellFolder(runningYear), "VELDELIA.Shell.dll");
            // A missing or sub-1024-byte source throws before any file is copied. The caller's
            // loop reports the error and stops.
            if (!File.Exists(sourceShell) || new FileInfo(sourceShell).Length < 1024L)
            {
                throw new InvalidOperationException("Source shell DLL is missing or implausibly small: " + sourceShell);
            }

            File.Copy(sourceShell, Path.Combine(shellFolder, "VELDELIA.Shell.dll"), true);

            ExtractYearSliceTo(fullZip, year, version, appFolder);
            // current.txt is written only after the extraction has succeeded, so it never names an
            // app folder that failed to extract.
            File.WriteAllText(currentFile, version);

            string shellDll = Path.Combine(shellFolder, "VELDELIA.Shell.dll");
            // The Assembly element holds the absolute path of the shell DLL in this year's own
            // shell folder, not in the running year's.
            string addinXml =
                "<RevitAddIns>\n" +
                "  <AddIn Type=\"Application\">\n" +
                "    <Name>FABAtool</Name>\n" +
                "    <Assembly>" + shellDll + "</Assembly>\n" +
                "    <AddInId>56641630-E7C2-48CD-9FEE-39F81F5252BA</AddInId>\n" +
                "    <FullClassName>VELDELIA.Shell.ShellApp</FullClassName>\n" +
                "    <Text>FABAtool</Text>\n" +
                "    <VendorId>ExampleVendor</VendorId>\n" +
                "    <VendorDescription>FABAtool Team</VendorDescription>\n" +
                "  </AddIn>\n" +
                "</RevitAddIns>\n";

            // UTF8Encoding(false) writes the manifest without a byte-order mark.
            File.WriteAllText(addinPath, addinXml, new UTF8Encoding(false));

            await Task.CompletedTask;
        }

        /// <summary>
        /// The destination is wiped and recreated, and then only entries under
        /// payload/&lt;year&gt;/app-&lt;version&gt;/ are copied with that prefix removed. For
        /// example, for year 2025 and version 1.4.0, payload/2025/app-1.4.0/bin/a.dll becomes
        /// destFolder\bin\a.dll. Entries for other years or versions are skipped.
        /// </summary>
        private static void ExtractYearSliceTo(string fullZip, string year, string version, string destFolder)
        {
            if (Directory.Exists(destFolder))
            {
                Directory.Delete(destFolder, true);
            }
            Directory.CreateDirectory(destFolder);

            string prefix = $"payload/{year}/app-{version}/";
            // Covers archives whose entry names use backslash separators. Both prefix checks
            // ignore case.
            string backslashPrefix = prefix.Replace('/', '\\');

            using (ZipArchive archive = ZipFile.OpenRead(fullZip))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string fullName = entry.FullName;
                    string relativePath = null;

                    if (fullName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        relativePath = fullName.Substring(prefix.Length);
                    }
                    else if (fullName.StartsWith(backslashPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        relativePath = fullName.Substring(backslashPrefix.Length);
                    }

                    // Skip entries outside the slice and directory entries.
                    if (string.IsNullOrEmpty(relativePath) || entry.Name.Length == 0)
                        continue;

                    string targetPath = Path.Combine(destFolder, relativePath);
                    Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
                    entry.ExtractToFile(targetPath, true);
                }
            }

            // The __version__ marker is written last, after every entry has been extracted.
            File.WriteAllText(Path.Combine(destFolder, "__version__"), version);
        }

        /// <summary>
        /// Checks 2023 to 2028. A year counts as installed if Revit.exe exists at the default
        /// install path, or failing that, if the year's registry key exists under HKLM. Registry
        /// errors leave that year out. The result is in ascending order.
        /// </summary>
        private static List<string> DetectInstalledRevitYears()
        {
            var years = new List<string>();

            foreach (string year in new[] { "2023", "2024", "2025", "2026", "2027", "2028" })
            {
                if (File.Exists("C:\\Program Files\\Autodesk\\Revit " + year + "\\Revit.exe"))
                {
                    years.Add(year);
                    continue;
                }

                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Autodesk\\Revit\\" + year))
                    {
                        if (key != null)
                        {
                            years.Add(year);
                        }
                    }
                }
                catch
                {
                }
            }

            return years;
        }

        private static async Task DownloadWithProgressAsync(string url, string destPath, bool reportProgress)
        {
            // ResponseHeadersRead streams the body straight to disk instead of buffering it all.
            // The client gives up after five minutes.
            using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromMinutes(5) })
            using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
            {
                // A non-success status throws here. RunCheckOnce catches the exception, reports it
                // when the run is reported, and returns.
                response.EnsureSuccessStatusCode();
                // The total is -1 when the server sends no Content-Length, and the progress block
                // below is then skipped.
                long total = response.Content.Headers.ContentLength ?? -1L;

                using (Stream input = await response.Content.ReadAsStreamAsync())
                using (FileStream output = new FileStream(destPath, FileMode.Create, FileAccess.Write, FileShare.None, 81920, true))
                {
                    byte[] buffer = new byte[81920];
                    long read = 0L;
                    int lastPercent = -1;

                    int count;
                    while ((count = await input.ReadAsync(buffer, 0, buffer.Length)) != 0)
                    {
                        await output.WriteAsync(buffer, 0, count);
                        read += count;

                        if (reportProgress && total > 0L)
                        {
                            // For example, after 40 MB of 80 MB, 40,000,000 × 100 / 80,000,000
                            // gives 50. Because a percent is reported only when it changes, there
                            // are at most 101 reports.
                            int percent = (int)(read * 100L / total);
                            if (percent != lastPercent)
                            {
                                lastPercent = percent;
                                UpdateStatus.Current.ReportProgress(percent);
                            }
                        }
                    }
                }
            }
        }

        private static bool DidStageRunningYear(List<(string Year, YearMode Mode)> plan, string runningYear)
        {
            foreach (var (year, mode) in plan)
            {
                if (year == runningYear && mode == YearMode.Update)
                {
                    return true;
                }
            }
            return false;
        }

        private static void ShowRestartPrompt(string version)
        {
            try
            {
                // The check usually runs on a thread-pool thread, so the dialog is posted to the
                // WPF dispatcher. If there is no dispatcher, or this thread already owns it, the
                // dialog is shown directly.
                Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;
                Action show = () =>
                {
                    var dialog = new TaskDialog("FABAtool update ready")
                    {
                        MainInstruction = "Update " + version + " downloaded",
                        MainContent = "Restart Revit now to install the update, or keep working and have it apply the next time you open Revit. Unsaved work in open documents will be lost if you restart now without saving first.",
                        CommonButtons = TaskDialogCommonButtons.None
                    };
                    dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Restart Revit now", "Closes Revit immediately and re-launches it on the new version. Save your work first.");
                    dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Later", "Keep working. The update installs automatically next time you open Revit.");

                    // Choosing the first link ends this Revit process. Choosing Later, or closing
                    // the dialog, leaves the staged files in place.
                    if (dialog.Show() == TaskDialogResult.CommandLink1)
                    {
                        RestartRevit();
                    }
                };

                if (dispatcher == null || dispatcher.CheckAccess())
                {
                    show();
                }
                else
                {
                    dispatcher.BeginInvoke(show);
                }
            }
            catch
            {
            }
        }

        private static void RestartRevit()
        {
            try
            {
                // Writes a PowerShell script that polls every 500 ms until this process id is
                // gone, starts the same executable again, and then deletes itself. Single quotes
                // are doubled so that the paths stay valid inside PowerShell single-quoted
                // strings.
                string revitExe = Process.GetCurrentProcess().MainModule?.FileName;
                if (string.IsNullOrEmpty(revitExe))
                {
                    TaskDialog.Show("FABAtool", "Could not determine Revit.exe path. Please close and reopen Revit manually.");
                    return;
                }

                int processId = Process.GetCurrentProcess().Id;
                string scriptPath = Path.Combine(Path.GetTempPath(), $"VELDELIA_restart_{Guid.NewGuid():N}.ps1");
                string escapedExe = revitExe.Replace("'", "''");
                string escapedScript = scriptPath.Replace("'", "''");

                string script =
                    "$ErrorActionPreference = 'SilentlyContinue'\r\n" +
                    $"while (Get-Process -Id {processId} -ErrorAction SilentlyContinue) {{ Start-Sleep -Milliseconds 500 }}\r\n" +
                    "Start-Process -FilePath '" + escapedExe + "'\r\n" +
                    "Remove-Item -Path '" + escapedScript + "' -Force\r\n";

                File.WriteAllText(scriptPath, script);

                Process.Start(new ProcessStartInfo("powershell.exe", "-NoProfile -WindowStyle Hidden -ExecutionPolicy Bypass -File \"" + scriptPath + "\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                });

                // The script keeps polling until the kill below ends this process, so Revit
                // relaunches only after the process has exited. Unsaved work is not saved.
                Thread.Sleep(200);
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception ex)
            {
                TaskDialog.Show("FABAtool", "Could not restart Revit: " + ex.Message + "\n\nPlease close and reopen Revit manually.");
            }
        }

        /// <summary>
        /// Uses the same dispatcher handling as the restart prompt. It only shows a close button
        /// and never restarts Revit. Any failure is ignored.
        /// </summary>
        private static void ShowCatchUpNotification(string year, string version)
        {
            try
            {
                Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;
                Action show = () =>
                {
                    new TaskDialog("FABAtool - Revit " + year + " configured")
                    {
                        MainInstruction = "FABAtool installed for Revit " + year,
                        MainContent = $"We noticed Revit {year} is installed on this machine and just set FABAtool up for it (version {version}). " +
                                      $"Open Revit {year} and the FABAtool ribbon will be there - no installer to run.",
                        CommonButtons = TaskDialogCommonButtons.Close,
                        DefaultButton = TaskDialogResult.Close
                    }.Show();
                };

                if (dispatcher == null || dispatcher.CheckAccess())
                {
                    show();
                }
                else
                {
                    dispatcher.BeginInvoke(show);
                }
            }
            catch
            {
            }
        }
    }
}
