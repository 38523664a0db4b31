/*
 * Runs the update server as a separate dotnet process on a free loopback port, feeds it a releases
 * file, and points a Production inspector server at it. The class fixture shares both across the
 * tests of the class. The tests ask for the update status of several current versions and rewrite
 * the releases file to show that a repeated call is served from a cache. They also check the
 * client generator route, which only a Development server exposes.
 */
using System.Diagnostics;
using System.Net;
using System.Text.Json.Nodes;

namespace Seldalia.Tests;

/// <summary>
/// The stand-in update server on a free loopback port, and an Inspector server (Production) pointed at it.
/// </summary>
public sealed class UpdateServerFixture : IDisposable
{
    /// <summary>
    /// Two prod releases and one newer beta, so a version between 2.4.1 and 3.0.0 has only the beta
    /// above it.
    /// </summary>
    public const string Releases = """
        [{ "major": 2, "minor": 4, "patch": 1, "channel": "prod", "updaterUrl": "http://127.0.0.1/2.4.1.exe", "description": "Fixes" },
         { "major": 1, "minor": 2, "patch": 0, "channel": "prod", "updaterUrl": "http://127.0.0.1/1.2.0.exe" },
         { "major": 3, "minor": 0, "patch": 0, "channel": "beta", "updaterUrl": "http://127.0.0.1/3.0.0.exe" }]
        """;

    public string ReleasesFile { get; } = Path.GetTempFileName();
    public InspectorServer Server { get; }
    private readonly Process _updateServer;

    public UpdateServerFixture()
    {
        File.WriteAllText(ReleasesFile, Releases);
        var url = $"http://127.0.0.1:{InspectorServer.FreePort()}";
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
        foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Seldalia.UpdateServer.dll"), "--urls", url, "--Releases", ReleasesFile })
            info.ArgumentList.Add(arg);
        // Reading the redirected output asynchronously drains the pipe, so the child never blocks
        // on a full buffer.
        _updateServer = Process.Start(info)!;
        _updateServer.BeginOutputReadLine();
        using var http = new HttpClient();
        // Polls until the update server answers. .Result wraps failures in AggregateException, and
        // the filter lets the 151st failure escape, so startup waits about 30 seconds at most.
        for (var i = 0; ; i++)
        {
            try { http.GetAsync($"{url}/versions/check-for-updates?version=1.0.0").Result.EnsureSuccessStatusCode(); break; }
            catch (AggregateException) when (i < 150) { Thread.Sleep(200); }
        }

        Server = new InspectorServer(null, new() { ["UpdateServerUrl"] = url });
    }

    public void Dispose()
    {
        Server.Dispose();
        _updateServer.Kill(true);
        File.Delete(ReleasesFile);
    }
}

public class UpdatesWebgenTests(UpdateServerFixture fixture) : IClassFixture<UpdateServerFixture>
{
    private Task<JsonNode> Status(string version) => fixture.Server.Get<JsonNode>($"api/updates/get-status?currentVersion={version}");

    [Fact]
    public async Task Update_check_reports_the_newer_release_and_serves_a_second_call_from_the_cache()
    {
        var first = await Status("2.0.0");
        Assert.Equal(("2.4.1", "http://127.0.0.1/2.4.1.exe", "Fixes"),
            ((string)first["latestRelease"]!["displayVersion"]!, (string)first["latestRelease"]!["updaterUrl"]!, (string?)first["latestRelease"]!["description"]));
        // With the file emptied, any answer that still names 2.4.1 must come from the inspector's
        // cache.
        File.WriteAllText(fixture.ReleasesFile, "[]");
        try
        {
            Assert.Equal(first.ToJsonString(), (await Status("2.0.0")).ToJsonString());
            // Another version gets no cached answer and sees the empty list.
            Assert.Null((await Status("2.0.1"))["latestRelease"]);
        }
        finally
        {
            // Restores the releases so that other tests sharing the fixture still see them.
            File.WriteAllText(fixture.ReleasesFile, UpdateServerFixture.Releases);
        }
    }

    [Theory]
    [InlineData("1.0.0", "2.4.1")] // newer: the newest of the newer releases
    [InlineData("2.4.1", null)] // same as the newest: none
    [InlineData("2.9.0", null)] // only a beta release is newer: none on the prod channel
    public async Task Update_status_names_the_newest_newer_release_or_none(string currentVersion, string? displayVersion)
    {
        // For 1.0.0 both 1.2.0 and 2.4.1 are newer, and only the newest, 2.4.1, is expected.
        Assert.Equal(displayVersion, (string?)(await Status(currentVersion))["latestRelease"]?["displayVersion"]);
    }

    [Fact]
    public async Task Client_generator_emits_a_module_per_controller_in_Development_only()
    {
        // The fixture server runs in Production, where the generator route answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await fixture.Server.Http.GetAsync("webgen/generate-files")).StatusCode);

        using var server = new InspectorServer(null, new() { ["ASPNETCORE_ENVIRONMENT"] = "Development" });
        var generated = await server.Get<JsonNode>("webgen/generate-files");
        Assert.Empty(generated["warnings"]!.AsArray());
        var modules = generated["package"]!["modules"]!.AsArray().ToDictionary(m => (string)m!["filename"]!, m => (string)m!["text"]!);
        foreach (var controller in new[] { "Clients", "Documents", "Export", "File", "Health", "Import", "Onboarding", "Stats", "Updates", "WatchedFolders" })
            Assert.Contains($"export const {char.ToLower(controller[0])}{controller[1..]}Client = {{", modules[$"{controller}Client.ts"]);
        Assert.Contains("listInvoices: new QueryEndpoint(apiOptions, listInvoices_runner", modules["DocumentsClient.ts"]);
        Assert.Contains("renderGenericFile: new UrlEndpoint(apiOptions, renderGenericFile_urlBuilder)", modules["FileClient.ts"]);
    }
}
