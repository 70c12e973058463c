/*
 * Tests the update checker's version comparison and its reading of a JSON manifest. The manifest
 * is served by a local HttpListener on a free loopback port, and FABATOOL_UPDATE_URL points the
 * checker at it for each test.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using VersionHandling;
using Xunit;

namespace FABAtool.Tests;

/// <summary>The only class that sets FABATOOL_UPDATE_URL (process-wide); its tests run one after another.</summary>
public class UpdateCheckerTests
{
    /// <summary>
    /// Year, month and build are compared, with or without a leading V. In these cases a two-part
    /// version or a suffix after the build is not reported as newer.
    /// </summary>
    [Theory]
    [InlineData("V26.07.001", "V26.06.019", true)]
    [InlineData("v26.06.020", "V26.06.019", true)]
    [InlineData("27.01.001", "V26.12.999", true)]
    [InlineData("V26.06.019", "V26.06.019", false)]
    [InlineData("V26.05.999", "V26.06.019", false)]
    [InlineData("V26.06", "V26.06.019", false)]
    [InlineData("V26.06.020-beta", "V26.06.019", false)]
    public void IsNewerVersion_ComparesYearMonthBuild(string online, string local, bool expected) =>
        Assert.Equal(expected, UpdateChecker.IsNewerVersion(online, local));

    [Theory]
    [InlineData("{\"manifest_version\":1,\"latest_version\":\"V99.01.001\",\"download_url\":\"http://127.0.0.1/FABAtool.zip\"}", true, "")]
    [InlineData("{\"manifest_version\":1,\"latest_version\":\"V20.01.001\"}", false, "")]
    [InlineData("{\"manifest_version\":1}", false, "no version field")]
    [InlineData(null, false, "Network error")]
    public async Task CheckForUpdatesAsync_ReadsTheManifest(string manifest, bool updateAvailable, string error)
    {
        var port = FreePort();
        using var server = new HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        // With no manifest the listener is not started, so the request fails and the result must
        // be an error mentioning a network error.
        if (manifest != null)
        {
            server.Start();
            // Answers the first request only, then closes the response.
            _ = Task.Run(async () =>
            {
                var context = await server.GetContextAsync();
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(manifest));
                context.Response.Close();
            });
        }
        Environment.SetEnvironmentVariable("FABATOOL_UPDATE_URL", $"http://127.0.0.1:{port}/version.json");
        try
        {
            var result = await UpdateChecker.CheckForUpdatesAsync();

            Assert.Equal((updateAvailable, error != ""), (result.IsUpdateAvailable, result.IsError));
            Assert.Contains(error, result.ErrorMessage);
            if (updateAvailable) Assert.Equal(("V99.01.001", "http://127.0.0.1/FABAtool.zip"), (result.LatestVersion, result.DownloadUrl));
        }
        finally
        {
            // Cleared in finally so the variable does not stay set for the rest of the process.
            Environment.SetEnvironmentVariable("FABATOOL_UPDATE_URL", null);
        }
    }

    private static int FreePort()
    {
        // Port 0 lets the operating system choose a free port. The listener is stopped again so
        // HttpListener can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
