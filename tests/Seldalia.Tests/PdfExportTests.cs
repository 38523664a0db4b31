/*
 * Checks PDF rendering and export on a server started with renderer arguments over the imported
 * import folder. RendererServer finds the repository root by searching upward for Seldalia.sln,
 * starts the server with the jre, jasper and renderer paths, and imports the folder once. The
 * tests render single invoices and restart a renderer that failed to start. They queue exports
 * through Queue and poll them through Progress, checking filtered output, partial failure, refused
 * destinations, name clashes, busy refusal and cancellation. The fixture is shared, so tests that
 * change data or pause the renderer undo it in finally blocks.
 */
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Seldalia.Tests;

/// <summary>
/// The server started with the stand-in renderer (stubs/PdfRenderer), over the imported import folder.
/// </summary>
public sealed class RendererServer : IAsyncLifetime
{
    internal static readonly string Root = FindRoot(AppContext.BaseDirectory);
    public InspectorServer Server { get; } = new(null, null,
        "--jreDir", Path.Combine(Root, "stubs", "PdfRenderer", "jre"), "--jasperDir", Path.GetTempPath(),
        "--pdfRendererPath", Path.Combine(AppContext.BaseDirectory, "PdfRenderer.dll"));
    public string Folder { get; } = TestData.ImportFolder();

    /// <summary>
    /// FindRoot climbs parent directories from the test output folder until one contains
    /// Seldalia.sln.
    /// </summary>
    private static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "Seldalia.sln")) ? dir : FindRoot(Path.GetDirectoryName(dir)!);

    public async Task InitializeAsync() => await ImportJob.Run(Server, Folder);

    public Task DisposeAsync()
    {
        Server.Dispose();
        Directory.Delete(Folder, true);
        return Task.CompletedTask;
    }
}

public class PdfExportTests(RendererServer fixture) : IClassFixture<RendererServer>
{
    private readonly InspectorServer server = fixture.Server;

    [DllImport("libc", SetLastError = true)]
    private static extern int kill(int pid, int signal);

    [Theory]
    [InlineData("4100000001", "Invoice SLD-2024-0042")]
    [InlineData("4100000002", "CreditNote SLD-2024-0051")]
    public async Task Render_generic_file_makes_the_pdf_of_an_invoice(string uploadId, string title)
    {
        var id = ImportJob.Count(server, $"SELECT id FROM spv_message WHERE upload_id = '{uploadId}'");
        // Source 2 requests a PDF of the message. The response carries a content type and a file
        // name built from the upload id.
        var response = await server.Http.GetAsync($"api/files/render-generic-file?serializedFileMeta={Uri.EscapeDataString($$"""{"messageId":{{id}},"source":2}""")}");
        response.EnsureSuccessStatusCode();
        Assert.Equal(("application/pdf", $"{uploadId}.pdf"), (response.Content.Headers.ContentType!.MediaType, response.Content.Headers.ContentDisposition!.FileName));
        var pdf = PdfReader.Open(await response.Content.ReadAsStreamAsync(), PdfDocumentOpenMode.Import);
        Assert.Equal((1, title), (pdf.PageCount, pdf.Info.Title));
        // The subject must show the upload index and a download index that begins with 3100000.
        Assert.Contains($"Index încărcare:   {uploadId}; Index descărcare: 3100000", pdf.Info.Subject);
    }

    [Fact]
    public async Task A_renderer_that_failed_to_start_is_started_again_by_the_next_pdf_request()
    {
        // The renderer's folder appears only after its first starts failed.
        var link = Path.Combine(Directory.CreateTempSubdirectory("renderer-").FullName, "bin");
        // The renderer path points into a bin folder that does not exist yet, so the server's
        // first attempts to start the renderer fail.
        using var late = new InspectorServer(null, null, "--jreDir", Path.Combine(RendererServer.Root, "stubs", "PdfRenderer", "jre"),
            "--jasperDir", Path.GetTempPath(), "--pdfRendererPath", Path.Combine(link, "PdfRenderer.dll"));
        var folder = Directory.CreateTempSubdirectory("import-").FullName;
        File.WriteAllBytes(Path.Combine(folder, "4100000006.xml"), TestData.Invoice("SLD-2024-0044"));
        await ImportJob.Run(late, folder);
        var url = $"api/files/render-generic-file?serializedFileMeta={Uri.EscapeDataString($$"""{"messageId":{{ImportJob.Count(late, "SELECT id FROM spv_message")}},"source":2}""")}";
        Assert.Equal(HttpStatusCode.InternalServerError, (await late.Http.GetAsync(url)).StatusCode);

        // The link makes the path resolve to the test output folder, which holds PdfRenderer.dll.
        // The next request then succeeds, showing the renderer is started again on demand.
        Directory.CreateSymbolicLink(link, AppContext.BaseDirectory);
        Assert.Equal(HttpStatusCode.OK, (await late.Http.GetAsync(url)).StatusCode);
        Directory.Delete(folder, true);
        Directory.Delete(Path.GetDirectoryName(link)!, true);
    }

    private async Task<(int Type, Guid CorrelationId)> Queue(int exportType, string destination, string quickSearch = "SLD")
    {
        var queued = await server.Post<JsonNode>("api/export/queue-job", new
        {
            exportType, correlationId = Guid.NewGuid(), destinationPath = destination, filters = new { filters = new { quickSearch } }
        });
        // The type is the queue response type, which is 0 when accepted. The other tests compare
        // it with the refusal codes.
        return ((int)queued["type"]!, (Guid)queued["correlationId"]!);
    }

    // ExporterJobStatus: Running = 1, Faulted = 2, Complete = 3, Canceled = 4.
    private async Task<JsonNode> Progress(Guid correlationId, int leastStatus = 2)
    {
        // Polls 100 ms apart until the status reaches leastStatus, or after about 30 seconds
        // returns the last stats anyway. The default of 2 waits for the job to end; passing 1
        // returns as soon as it runs.
        for (var i = 0; ; i++)
        {
            var stats = (await server.Get<JsonNode>($"api/export/get-job-progress?correlationId={correlationId}"))["stats"]!;
            if ((int)stats["status"]! >= leastStatus || i == 300)
                return stats;
            await Task.Delay(100);
        }
    }

    // ExportType: Single = 0, Combined = 1.
    [Theory]
    [InlineData(0, new[] { "4100000001.pdf", "4100000002.pdf", "4100000005.pdf", "4100000006.pdf" }, 1)]
    [InlineData(1, new[] { "facturi_combinate_" }, 4)]
    public async Task Export_writes_the_filtered_invoices_as_pdfs(int exportType, string[] names, int pages)
    {
        // The destination is two levels below a new temp folder and does not exist yet, so the
        // export must create it.
        var destination = Path.Combine(Directory.CreateTempSubdirectory("export-").FullName, "new", "folder");
        var (type, correlationId) = await Queue(exportType, destination);
        Assert.Equal(0, type);
        // All four invoices that match "SLD" complete without errors. Single export gives four
        // one-page files, and combined export gives one file of four pages.
        Assert.Equal("""{"status":3,"totalEntries":4,"completedEntries":4,"errors":0}""", (await Progress(correlationId)).ToJsonString());

        var files = Directory.GetFiles(destination).Order().ToList();
        Assert.Equal(names.Length, files.Count);
        Assert.All(names.Zip(files), p => Assert.StartsWith(p.First, Path.GetFileName(p.Second)));
        Assert.All(files, f => Assert.Equal(pages, PdfReader.Open(f, PdfDocumentOpenMode.Import).PageCount));
    }

    [Fact]
    public async Task Combined_export_leaves_out_an_invoice_that_fails_to_render_and_merges_the_rest()
    {
        // The renderer refuses an invoice sent as a credit note.
        var id = ImportJob.Count(server, "SELECT min(id) FROM spv_message WHERE document_type = 380");
        // The lowest-id message of type 380 is relabelled as 381, which the renderer refuses. The
        // finally block sets it back because other tests share this data.
        ImportJob.Count(server, $"UPDATE spv_message SET document_type = 381 WHERE id = {id}; SELECT changes()");
        try
        {
            var destination = Directory.CreateTempSubdirectory("export-").FullName;
            var (_, correlationId) = await Queue(1, destination);
            // One entry fails and the other three are merged, so the job still completes with one
            // error and the merged file has 3 pages.
            Assert.Equal("""{"status":3,"totalEntries":4,"completedEntries":3,"errors":1}""", (await Progress(correlationId)).ToJsonString());
            Assert.Equal(3, PdfReader.Open(Directory.GetFiles(destination).Single(), PdfDocumentOpenMode.Import).PageCount);
        }
        finally
        {
            ImportJob.Count(server, $"UPDATE spv_message SET document_type = 380 WHERE id = {id}; SELECT changes()");
        }
    }

    // ResponseType: WrongPath = 2, NoEntries = 3.
    [Theory]
    [InlineData("4100000006.xml/out", "SLD", 2)]
    [InlineData("out", "NOTHING-MATCHES", 3)]
    public async Task Export_is_refused_for_a_bad_destination_or_no_entries(string destination, string quickSearch, int expected)
    {
        // A destination under the existing file 4100000006.xml gets code 2, and a search matching
        // nothing gets code 3.
        Assert.Equal(expected, (await Queue(0, Path.Combine(fixture.Folder, destination), quickSearch)).Type);
    }

    [Fact]
    public async Task Export_into_a_folder_holding_the_names_numbers_the_new_files()
    {
        var destination = Directory.CreateTempSubdirectory("export-").FullName;
        File.WriteAllText(Path.Combine(destination, "4100000001.pdf"), "kept");
        // "SLD-2024-0042" matches only 4100000001. Its name is already taken in the destination,
        // so the new file is written as 4100000001_1.pdf and the existing file is left as it was.
        var (_, correlationId) = await Queue(0, destination, "SLD-2024-0042");
        await Progress(correlationId);
        Assert.Equal("kept", File.ReadAllText(Path.Combine(destination, "4100000001.pdf")));
        Assert.Equal(1, PdfReader.Open(Path.Combine(destination, "4100000001_1.pdf"), PdfDocumentOpenMode.Import).PageCount);
    }

    [Fact]
    public async Task A_running_export_keeps_others_busy_and_can_be_cancelled()
    {
        // The renderer is held stopped so the first export keeps running.
        var renderer = Process.GetProcesses().Select(p => p.Id).Single(id =>
        {
            try { return File.ReadAllText($"/proc/{id}/stat").Split(' ')[3] == server.Process.Id.ToString(); }
            catch (IOException) { return false; }
        });
        // The Linux-only kill call must succeed with 0 before the export starts. The finally block
        // must send its signal even when an assertion fails, since the renderer belongs to the
        // server shared by the whole class.
        Assert.Equal(0, kill(renderer, 19));
        try
        {
            var destination = Directory.CreateTempSubdirectory("export-").FullName;
            var (_, running) = await Queue(0, destination);
            // Progress with leastStatus 1 returns once the export reports Running, so the second
            // export is queued while the first still holds the exporter.
            Assert.Equal(1, (int)(await Progress(running, 1))["status"]!);
            // ResponseType.ExporterBusy = 1, after waiting 10 s for the running export.
            Assert.Equal(1, (await Queue(1, destination)).Type);

            (await server.Http.PostAsync($"api/export/cancel?correlationId={running}", null)).EnsureSuccessStatusCode();
            // After the cancel request the running export must reach status 4.
            Assert.Equal(4, (int)(await Progress(running, 4))["status"]!);
        }
        finally
        {
            kill(renderer, 18);
        }
    }
}
