/*
 * Drives watched folders through the running server's HTTP API: adding a folder, importing files
 * dropped into it, catching up on files added while the server was down, and stopping once the
 * folder is removed. It also checks the file filter helper directly, and that the server exits
 * when its parent process ends.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Seldalia.InspectorApi.Services;

namespace Seldalia.Tests;

public class WatchedFoldersTests
{
    private static async Task<JsonArray> Jobs(InspectorServer server, int count)
    {
        // Polls for about 30 seconds at most, until at least count jobs exist and the first listed
        // job has discovered files.
        for (var i = 0; i < 150; i++)
        {
            var jobs = await server.Get<JsonArray>("api/import/list-jobs");
            if (jobs.Count >= count && (int)jobs[0]!["discoveredFiles"]! > 0) return jobs;
            await Task.Delay(200);
        }

        throw new TimeoutException("No import job");
    }

    [Fact]
    public async Task Watched_folder_imports_new_files_by_itself_reconciles_at_start_and_stops_when_removed()
    {
        using var server = new InspectorServer();
        var folder = Directory.CreateTempSubdirectory("Watched-").FullName;
        (await server.Http.PostAsJsonAsync("api/watched-folders/add", new { paths = new[] { folder }, extensionFilter = new[] { ".xml" } })).EnsureSuccessStatusCode();
        var watched = (await server.Get<JsonArray>("api/watched-folders/list")).Single()!;
        Assert.Equal(folder, (string)watched["path"]!);

        // Gives the watcher time to start before any file is written.
        await Task.Delay(500);
        File.WriteAllBytes(Path.Combine(folder, "a.XML"), TestData.Invoice("W-1"));
        File.WriteAllBytes(Path.Combine(folder, "b.zip"), TestData.Zip(("c.xml", TestData.Invoice("W-2"))));
        File.WriteAllText(Path.Combine(folder, "readme.txt"), "not imported");
        // Only a.XML counts: the .xml filter matches it despite the case, b.zip is outside the
        // filter and readme.txt is outside both.
        Assert.Equal(1, (int)(await Jobs(server, 1))[0]!["discoveredFiles"]!);

        // Files added while the server is down are picked up at start.
        server.Stop();
        File.WriteAllBytes(Path.Combine(folder, "d.xml"), TestData.Invoice("W-3"));
        server.Start();
        Assert.Equal(1, (int)(await Jobs(server, 2))[0]!["discoveredFiles"]!);
        // Two messages, from W-1 and W-3; W-2 inside b.zip was never imported.
        Assert.Equal(2, ImportJob.Count(server, "SELECT count(*) FROM spv_message"));

        (await server.Http.PostAsJsonAsync("api/watched-folders/remove", new { id = (int)watched["id"]! })).EnsureSuccessStatusCode();
        Assert.Empty(await server.Get<JsonArray>("api/watched-folders/list"));
        File.WriteAllBytes(Path.Combine(folder, "e.xml"), TestData.Invoice("W-4"));
        // Eight seconds with no new job show that the watcher stopped on removal.
        await Task.Delay(8000);
        Assert.Equal(2, (await server.Get<JsonArray>("api/import/list-jobs")).Count);
        Directory.Delete(folder, true);
    }

    [Theory]
    [InlineData(".xml,.zip", "a.xml,b.zip")]
    [InlineData(".txt,.zip", "b.zip")]
    [InlineData("", "")]
    public void Watched_folder_files_are_those_of_the_filter_within_xml_and_zip(string filter, string expected)
    {
        var folder = Directory.CreateTempSubdirectory("filter-").FullName;
        foreach (var name in new[] { "a.xml", "b.zip", "c.txt" })
            File.WriteAllText(Path.Combine(folder, name), "");
        // Extensions other than .xml and .zip select nothing, and an empty filter selects no file.
        var targets = ImportHelpers.GetTargets([folder], filter.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList());
        Assert.Equal(expected, string.Join(",", targets.Select(Path.GetFileName).Order()));
        Directory.Delete(folder, true);
    }

    [Fact]
    public void Server_stops_by_itself_once_its_parent_process_is_gone()
    {
        using var parent = Process.Start("sleep", "120");
        using var server = new InspectorServer(null, null, "--parentPid", parent.Id.ToString());
        parent.Kill();
        // The server must exit by itself within 30 seconds of the parent's death.
        Assert.True(server.Process.WaitForExit(TimeSpan.FromSeconds(30)));
    }
}
