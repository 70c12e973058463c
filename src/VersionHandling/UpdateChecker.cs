/*
 * Fetches a JSON update manifest over HTTP, decides whether it names a newer version than the
 * built-in one, and exposes a shared status object that reports the check's progress.
 * CheckForUpdatesAsync downloads and deserializes the manifest, then passes latest_version and the
 * local VersionInfo.Version to IsNewerVersion. IsNewerVersion parses both with ParseTriplet and
 * compares year, month and build in turn. Failures inside the check are caught and returned as an
 * UpdateCheckResult with IsError set, so callers read flags instead of catching exceptions.
 * UpdateStatus is a single instance whose methods each set several properties together, and every
 * assignment raises PropertyChanged; nothing in it enforces the order in which those methods are
 * called.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Newtonsoft.Json;

namespace VersionHandling
{
    public static class VersionInfo
    {
        // Format: V{2-digit-year}.MM.{3-digit-build}
        // e.g. "V26.06.003" = year 26 (2026), June, 3rd build that month.
        public static readonly string Version = "V26.06.019";
    }

    public static class UpdateChecker
    {
        private static readonly string versionUrl = "https://tool-updates.example/api/version.json";
        /// <summary>
        /// Read once when the class initializes, and always passed to IsNewerVersion as the local
        /// side of the comparison.
        /// </summary>
        private static readonly string currentVersion = VersionInfo.Version;

        // Matches the JSON shape of the update manifest:
        //   { "manifest_version": 1, "latest_version": "...", "download_url": "...", ... }
        private class VersionInfoResponse
        {
            public int manifest_version { get; set; } = 1;
            public string latest_version { get; set; } = string.Empty;
            public string download_url { get; set; } = string.Empty;
        }

        /// <summary>
        /// Two shapes are returned: IsError with ErrorMessage filled, or IsUpdateAvailable with
        /// LatestVersion and DownloadUrl filled. The strings that a shape does not use stay empty.
        /// </summary>
        public class UpdateCheckResult
        {
            public bool IsUpdateAvailable { get; set; }
            public bool IsError { get; set; }
            public string LatestVersion { get; set; } = string.Empty;
            public string DownloadUrl { get; set; } = string.Empty;
            public string ErrorMessage { get; set; } = string.Empty;
        }

        public static async Task<UpdateCheckResult> CheckForUpdatesAsync()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // Ten seconds bounds the whole request. When it elapses, HttpClient cancels
                    // with a TaskCanceledException, which the first handler below reports as a
                    // timeout.
                    client.Timeout = TimeSpan.FromSeconds(10);
                    // FABATOOL_UPDATE_URL, when set, points the check at another manifest (e.g. one served on 127.0.0.1).
                    string response = await client.GetStringAsync(Environment.GetEnvironmentVariable("FABATOOL_UPDATE_URL") ?? versionUrl);
                    VersionInfoResponse? responseObject = JsonConvert.DeserializeObject<VersionInfoResponse>(response);

                    // A body of literal JSON null deserializes to null. A missing or blank
                    // latest_version is treated the same way, since there is nothing to compare.
                    if (responseObject == null || string.IsNullOrWhiteSpace(responseObject.latest_version))
                    {
                        return new UpdateCheckResult
                        {
                            IsError = true,
                            ErrorMessage = "Update server returned an unexpected response (no version field)."
                        };
                    }

                    return new UpdateCheckResult
                    {
                        IsUpdateAvailable = IsNewerVersion(responseObject.latest_version, currentVersion),
                        LatestVersion = responseObject.latest_version,
                        DownloadUrl = responseObject.download_url ?? string.Empty
                    };
                }
            }
            catch (TaskCanceledException)
            {
                return new UpdateCheckResult { IsError = true, ErrorMessage = "Update server timed out." };
            }
            catch (HttpRequestException ex)
            {
                return new UpdateCheckResult { IsError = true, ErrorMessage = $"Network error: {ex.Message}" };
            }
            catch (JsonException ex)
            {
                return new UpdateCheckResult { IsError = true, ErrorMessage = $"Could not parse update response: {ex.Message}" };
            }
            catch (Exception ex)
            {
                // Catches whatever the more specific handlers above miss, so failures in the check
                // come back as a result rather than a thrown exception.
                return new UpdateCheckResult { IsError = true, ErrorMessage = ex.Message };
            }
        }

        /// <summary>
        /// Compares dotted version strings segment-by-segment as numbers. Accepts an
        /// optional "v"/"V" prefix so a tag-shaped value like "v26.13.001" is compared
        /// the same as "26.13.001". Returns false on an unparseable version string
        /// rather than throwing.
        /// </summary>
        public static bool IsNewerVersion(string onlineVersion, string localVersion)
        {
            try
            {
                int[] online = ParseTriplet(onlineVersion);
                int[] local = ParseTriplet(localVersion);
                // Example: online "v26.13.001" against local "V26.06.019" parses to [26,13,1] and
                // [26,6,19]. The years tie and 13 > 6, so the result is true. Equal triplets reach
                // the build check and return false.
                if (online[0] != local[0]) return online[0] > local[0];
                if (online[1] != local[1]) return online[1] > local[1];
                return online[2] > local[2];
            }
            catch
            {
                // Any FormatException or OverflowException from parsing lands here. A malformed
                // manifest version therefore reads as "no update" rather than as an error.
                return false;
            }
        }

        private static int[] ParseTriplet(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) throw new FormatException("empty version");
            string s = raw.Trim();
            // Strips at most one leading letter, in either case.
            if (s.StartsWith("v", StringComparison.OrdinalIgnoreCase)) s = s.Substring(1);
            string[] parts = s.Split('.');
            if (parts.Length < 3) throw new FormatException($"version '{raw}' is not in YEAR.MONTH.BUILD form");
            // int.Parse accepts leading zeros, so "06" and "6" compare equal. A non-numeric
            // segment throws FormatException, and one too large for int throws OverflowException.
            return new[] { int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]) };
        }
    }

    /// <summary>
    /// Singleton holder for the update check's current state, surfaced as a live
    /// status line.
    /// </summary>
    public sealed class UpdateStatus : INotifyPropertyChanged
    {
        /// <summary>
        /// Created once at type initialization; the private constructor keeps it the only instance.
        /// </summary>
        public static UpdateStatus Current { get; } = new UpdateStatus();

        private UpdateStatus() { }

        private string _statusText = string.Empty;
        public string StatusText
        {
            get => _statusText;
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            // CallerMemberName supplies "StatusText" as the name.
            private set { _statusText = value; OnPropertyChanged(); }
        }

        private double _progressPercent;
        public double ProgressPercent
        {
            get => _progressPercent;
            private set { _progressPercent = value; OnPropertyChanged(); }
        }

        private bool _showProgress;
        public bool ShowProgress
        {
            get => _showProgress;
            private set { _showProgress = value; OnPropertyChanged(); }
        }

        private bool _isFinished;
        public bool IsFinished
        {
            get => _isFinished;
            private set { _isFinished = value; OnPropertyChanged(); }
        }

        public void Begin()
        {
            StatusText = "Checking for updates...";
            ProgressPercent = 0;
            ShowProgress = false;
            IsFinished = false;
        }

        /// <summary>
        /// Leaves ProgressPercent as it was; only ShowProgress is cleared.
        /// </summary>
        public void MarkUpToDate()
        {
            StatusText = "Up to date";
            ShowProgress = false;
            IsFinished = true;
        }

        public void BeginDownload(string version)
        {
            StatusText = $"Downloading update {version}...";
            ProgressPercent = 0;
            ShowProgress = true;
            IsFinished = false;
        }

        public void ReportProgress(double percent)
        {
            // Clamps to the range 0–100, so 120 becomes 100 and -5 becomes 0. ShowProgress is not
            // changed here; only BeginDownload turns it on.
            if (percent < 0) percent = 0;
            if (percent > 100) percent = 100;
            ProgressPercent = percent;
        }

        public void MarkDownloadComplete(string version)
        {
            StatusText = $"Update {version} ready - restart Revit to install";
            ProgressPercent = 100;
            ShowProgress = false;
            IsFinished = true;
        }

        /// <summary>
        /// Like MarkUpToDate, keeps ProgressPercent and sets IsFinished, so it can end either the
        /// version check or a download.
        /// </summary>
        public void MarkError(string message)
        {
            StatusText = $"Update check failed: {message}";
            ShowProgress = false;
            IsFinished = true;
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>Raised when a manual re-run of the update check is requested.</summary>
        public event Action? ManualCheckRequested;
        /// <summary>
        /// Does nothing when no handler is subscribed. Handlers run synchronously on the calling
        /// thread before this returns.
        /// </summary>
        public void RequestManualCheck() => ManualCheckRequested?.Invoke();
    }
}
