/*
 * Drives the server's import queue over HTTP and checks what an import leaves behind.
 * ImportJob.Run queues one path, then polls the job's progress until it finishes or fails.
 * ImportJob.Count runs raw SQL against the server's SQLite file so tests can read or change rows
 * directly. The tests run a full import and its reports, re-import both unchanged and changed
 * files, and cancel a large job before it can finish.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Data.Sqlite;

namespace Seldalia.Tests;

/// <summary>
/// Runs import jobs the way the front end does: queue, poll the progress, read the job's summary and errors.
/// </summary>
public static class ImportJob
{
    public static async Task<JsonNode> Run(InspectorServer server, string path, bool addToWatched = false)
    {
        var correlationId = Guid.NewGuid();
        // A fresh correlation id per call keeps each job's progress separate. Only .xml and .zip
        // files are named in the directory filter.
        var queued = await server.Post<JsonNode>("api/import/queue-job", new
        {
            correlationId, paths = new[] { path }, directoryExtensionFilter = new[] { ".xml", ".zip" }, addToWatched
        });
        // Any queue response type other than 0 fails the test before polling starts.
        Assert.Equal(0, (int)queued["type"]!);
        // The loop makes up to 300 polls 100 ms apart, about 30 seconds in all. It returns the
        // progress as soon as the status reads 4 and fails at once if the status reads 3.
        for (var i = 0; i < 300; i++)
        {
            var progress = await server.Get<JsonNode>($"api/import/get-job-progress?correlationId={correlationId}");
            var status = (int)progress["stats"]!["status"]!;
            if (status == 4)
                return progress;
            Assert.NotEqual(3, status);
            await Task.Delay(100);
        }

        throw new TimeoutException("Import did not complete");
    }

    public static long Count(InspectorServer server, string sql)
    {
        // Pooling is turned off so the connection is really closed when it is disposed. Each call
        // opens its own connection.
        using var conn = new SqliteConnection($"Data Source={Path.Combine(server.DataDir, "app.db")};Pooling=False");
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        // Only the first column of the first row comes back, as a long. Writes therefore end with
        // SELECT changes() to return how many rows they touched, and a query that yields nothing
        // makes this throw.
        return (long)cmd.ExecuteScalar()!;
    }
}

public class ImportJobTests
{
    [Fact]
    public async Task Import_stages_merges_and_reports_the_job_and_its_errors()
    {
        using var server = new InspectorServer();
        var folder = TestData.ImportFolder();

        var progress = await ImportJob.Run(server, folder);
        var counts = progress["stats"]!["processedCounts"]!;
        // The folder holds 4 invoices, 1 reply, 1 notice, 1 signature and 3 archives. The summary
        // below expects the same document counts plus 3 errors.
        Assert.Equal((4, 1, 1, 1, 3), ((int)counts["invoices"]!, (int)counts["replies"]!, (int)counts["notices"]!, (int)counts["signatures"]!, (int)counts["archives"]!));
        var jobId = (long)progress["importJobId"]!;

        var summary = await server.Get<JsonNode>($"api/import/get-job-summary?groupId={jobId}");
        Assert.Equal((4, 1, 1, 3), ((int)summary["invoiceCount"]!, (int)summary["replyCount"]!, (int)summary["noticeCount"]!, (int)summary["errorCount"]!));
        var jobs = await server.Get<JsonArray>("api/import/list-jobs");
        Assert.Equal(jobId, (long)jobs.Single()!["id"]!);

        var errors = await server.Get<JsonArray>($"api/import/list-job-errors?importJobId={jobId}");
        var errorTypes = errors.ToDictionary(r => (string)r!["fileName"]!, r => (int)r!["errorType"]!);
        // UnknownType = 3, FailedExtraction = 4
        Assert.Equal(new Dictionary<string, int> { ["broken.xml"] = 4, ["cii.xml"] = 3, ["readme.txt"] = 3 }, errorTypes);

        // The 6 stored messages are the 4 invoices, the reply and the notice. The job was queued
        // without addToWatched, and the path table is expected to stay empty.
        Assert.Equal(6, ImportJob.Count(server, "SELECT count(*) FROM spv_message"));
        Assert.Equal(1, ImportJob.Count(server, "SELECT count(*) FROM spv_signature WHERE is_valid_envelope = 1"));
        Assert.Equal(1, ImportJob.Count(server, "SELECT count(*) FROM registry_discovered_cert"));
        Assert.Equal(0, ImportJob.Count(server, "SELECT count(*) FROM path"));

        // The same files again add no messages; a changed archive drops the entries it no longer holds.
        await ImportJob.Run(server, folder);
        Assert.Equal(6, ImportJob.Count(server, "SELECT count(*) FROM spv_message"));
        var tracked = ImportJob.Count(server, "SELECT count(*) FROM tracked_file");
        // The rewritten archive keeps only 4100000002.xml, now holding a credit note. The next
        // import drops 4 tracked files, but the message count stays at 6.
        File.WriteAllBytes(Path.Combine(folder, "3100000002.zip"), TestData.Zip(("4100000002.xml", TestData.Ubl("credit-note.xml"))));
        await ImportJob.Run(server, folder);
        Assert.Equal(tracked - 4, ImportJob.Count(server, "SELECT count(*) FROM tracked_file"));
        Assert.Equal(6, ImportJob.Count(server, "SELECT count(*) FROM spv_message"));
        Directory.Delete(folder, true);
    }

    [Fact]
    public async Task Cancel_ends_a_running_job_without_saving_it()
    {
        using var server = new InspectorServer();
        var folder = Directory.CreateTempSubdirectory("import-").FullName;
        // With 400 invoices the job is still running when the cancel arrives right after queueing.
        for (var i = 0; i < 400; i++)
            File.WriteAllBytes(Path.Combine(folder, $"{4200000000 + i}.xml"), TestData.Invoice($"BULK-{i}"));

        var correlationId = Guid.NewGuid();
        await server.Post<JsonNode>("api/import/queue-job", new { correlationId, paths = new[] { folder }, directoryExtensionFilter = new[] { ".xml" } });
        (await server.Http.PostAsync($"api/import/cancel?correlationId={correlationId}", null)).EnsureSuccessStatusCode();

        await Task.Delay(2000);
        var progress = await server.Get<JsonNode>($"api/import/get-job-progress?correlationId={correlationId}");
        // After the cancel the status may read either 3 or 5. In both cases the job is not listed,
        // so nothing of it was saved.
        Assert.Contains((int)progress["stats"]!["status"]!, new[] { 3, 5 });
        Assert.Empty(await server.Get<JsonArray>("api/import/list-jobs"));
        Directory.Delete(folder, true);
    }
}
