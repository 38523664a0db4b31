/*
 * Runs a local Java PDF renderer as a child process and converts invoice XML into PDF by posting
 * it to that process over loopback HTTP. The host starts the renderer in the background, and every
 * GenerateReport call checks it first, so a renderer that has exited is launched again when the
 * next report is requested. The process handle and its port are shared state; starting and
 * stopping go through one async lock, and the port is cleared on exit, failure or stop. Nothing is
 * launched unless the JRE, Jasper and renderer paths are all configured.
 */
using System.Diagnostics;
using System.Net;
using System.Text;
using Seldalia.Envoice;
using Seldalia.InspectorResources;
using Seldalia.Utilities;
using Flurl;
using Flurl.Http;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Nito.AsyncEx;
using Serilog;

namespace Seldalia.InspectorApi.Background;

public class AnafReportingProcess(AppArguments appArguments) : IHostedService
{
    /// <summary>
    /// Serialises start and stop. The lock is not reentrant, so code that already holds it calls
    /// StopProcessImpl directly instead of StopProcessAsync.
    /// </summary>
    private readonly AsyncLock _mutex = new();
    private readonly CancellationTokenSource _shutdownCts = new(); // Single source for process termination
    private Process? _javaProcess;
    /// <summary>
    /// Set just before startup verification. It is reset to null on failed verification, on stop,
    /// and by the Exited handler, so GenerateReport treats null as "no renderer".
    /// </summary>
    private int? _currentPort;
    private bool IsProcessRunning => _javaProcess is { HasExited: false };

    /// <summary>
    /// JVM options placed before -jar: headless AWT, and java.lang and java.util opened to unnamed
    /// modules.
    /// </summary>
    private static readonly string JreParams = "-Djava.awt.headless=true --add-opens java.base/java.lang=ALL-UNNAMED --add-opens java.base/java.util=ALL-UNNAMED";

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // Returns at once without awaiting the launch. Startup errors are only logged by the Safe
        // wrapper, so a missing or broken renderer never fails host startup.
        var startTimestamp = Stopwatch.GetTimestamp();

        // Start the initial process asynchronously
        TaskUtils.Forget(Task.Run(async () => await EnsureJavaProcessStartedSafe(cancellationToken), cancellationToken));

        Log.Information("Started {Name} in {Elapsed}ms", nameof(AnafReportingProcess), (long)Stopwatch.GetElapsedTime(startTimestamp).TotalMilliseconds);
        return Task.CompletedTask;
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        var startTimestamp = Stopwatch.GetTimestamp();
        _shutdownCts.Cancel();
        // Kills the renderer under the lock. A GenerateReport call made after this can still
        // launch a new one.
        await StopProcessAsync(cancellationToken);
        Log.Information("Stopped {Name} in {Elapsed}ms", nameof(AnafReportingProcess), (long)Stopwatch.GetElapsedTime(startTimestamp).TotalMilliseconds);
    }

    public async Task<GeneratePayloadResponse> GenerateReport(GenerateReportPayload payload, CancellationToken ct = default)
    {
        // The first call after a crash or a slow start may block here while the process is
        // launched and pinged, which can take several seconds.
        await EnsureJavaProcessStarted(ct);

        // Still null when an install path is blank, because EnsureJavaProcessStarted then returns
        // without launching anything. The caller gets an exception instead of a request to an
        // unbound port.
        if (_currentPort is null)
        {
            throw new InvalidOperationException("Java process is not running");
        }

        // The payload bytes are decoded as UTF-8, flattened, and re-encoded as UTF-8 below for the
        // upload.
        var content = Encoding.UTF8.GetString(payload.Content);
        // Remove unsupported diacritics
        var sanitized = Internationalization.FlattenRomanianDiacritics(content);
        Log.Information("Transforming PDF for issueId={IssueId} dl={DownloadId}, ul={UploadId}",
            payload.IssueId, payload.DownloadId, payload.UploadId);

        var startTs = Stopwatch.GetTimestamp();
#pragma warning disable CA1308 // Normalize strings to uppercase
        // Each heading is null when its source value is missing. For example, an upload id with no
        // download id and no date serialises as a two-element array whose second element is null.
        var stampHeadings = new List<string?>
        {
            payload.UploadId is null ? null : $"Index încărcare:   {payload.UploadId}",
            payload.DownloadId is null ? null : $"Index descărcare: {payload.DownloadId}",
            payload.UploadDateUtc is not null ? $"Dată încărcare: {Fmt.DateTime(payload.UploadDateUtc.Value.ToRomanianTime())}" : null,
        };
#pragma warning restore CA1308 // Normalize strings to uppercase

        // Keep as null if no stamp headings to avoid issues when java app parses it
        var stampJson = !stampHeadings.Any(h => h is not null) ? null : JsonConvert.SerializeObject(stampHeadings);

        // Uses a 15-second timeout. Any message format other than UblInvoice is sent as
        // CreditNote, and the renderer is pinned to the same report version it was launched with.
        var response = await $"http://127.0.0.1:{_currentPort}"
            .AppendPathSegment("generate-report")
            .WithTimeout(TimeSpan.FromSeconds(15))
            .PostMultipartAsync(b => b
                .AddFile(
                    "file",
                    new MemoryStream(Encoding.UTF8.GetBytes(sanitized)),
                    $"doc{KnownExtension.Xml}",
                    "application/xml")
                .AddString("docType", payload.MessageFormat == EnvoiceMessageFormat.UblInvoice ? "Invoice" : "CreditNote")
                .AddString("reportVersion", InspectorConstants.ExternalPdfVersions.OwnLatest)
                .AddString("stampJson", stampJson)
                , HttpCompletionOption.ResponseContentRead, ct);

        var contentType = response.GetContentType();
        // Only status 200 with a PDF content type counts as success. Anything else is reported as
        // failure with no file and is not logged here.
        if (response.StatusCode != (int)HttpStatusCode.OK || contentType != KnownMimeTypes.Pdf)
        {
            return new GeneratePayloadResponse
            {
                IsSuccess = false,
            };
        }

        var duration = Stopwatch.GetElapsedTime(startTs);
        Log.Information("Transformed PDF in {Duration}ms for issueId={IssueId} dl={DownloadId}, ul={UploadId}",
            duration.TotalMilliseconds, payload.IssueId, payload.DownloadId, payload.UploadId);

        // The body is read only after the checks, so failed responses are never buffered into the
        // result.
        var bytes = await response.GetBytesAsync();
        var headers = response.ResponseMessage.Content.Headers;

        // The file name prefers the extended filename* parameter of Content-Disposition over the
        // plain filename.
        return new GeneratePayloadResponse
        {
            IsSuccess = true,
            DownloadedFile = new DownloadedFile()
            {
                Content = bytes,
                MimeType = headers.ContentType?.MediaType,
                FileName = headers.ContentDisposition?.FileNameStar ?? headers.ContentDisposition?.FileName,
            },
        };
    }

    /// <summary>
    /// Used only for the fire-and-forget start, where an exception would otherwise go unobserved.
    /// </summary>
    private async Task EnsureJavaProcessStartedSafe(CancellationToken ct)
    {
        try
        {
            await EnsureJavaProcessStarted(ct);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to start java process");
        }
    }

    private async Task EnsureJavaProcessStarted(CancellationToken cancellationToken)
    {
        // System is not installed, don't start java process
        if (string.IsNullOrWhiteSpace(appArguments.JreDir) ||
            string.IsNullOrWhiteSpace(appArguments.JasperDir) ||
            string.IsNullOrWhiteSpace(appArguments.PdfRendererPath))
        {
            return;
        }

        // Check if process is already running
        if (IsProcessRunning)
        {
            return;
        }

        // The earlier check is a lock-free fast path. The same check is repeated after the lock is
        // taken, because another caller may have started the process while this one waited.
        using var l = await _mutex.LockAsync(cancellationToken);

        // Double-check after acquiring lock
        if (IsProcessRunning)
        {
            return;
        }

        await StartJavaProcessAsync(cancellationToken);
    }

    private async Task StartJavaProcessAsync(CancellationToken cancellationToken)
    {
        // The port is chosen before launch and passed with -p. The renderer must bind it itself;
        // nothing reserves it in between.
        var port = GetRandomUnusedPort();
        // Only the Windows executable name under the JRE's bin folder is looked up.
        var javaPath = Path.Combine(appArguments.JreDir, "bin", "java.exe");

        var currentProcessId = Environment.ProcessId;

        var startInfo = new ProcessStartInfo
        {
            FileName = javaPath,
            Arguments =
                $"{JreParams} -jar \"{appArguments.PdfRendererPath}\" -p {port} -j \"{appArguments.JasperDir}\" -pid {currentProcessId} -prl {InspectorConstants.ExternalPdfVersions.OwnLatest}",
            UseShellExecute = false,
            CreateNoWindow = true,
        };

        var process = new Process { StartInfo = startInfo };

        try
        {
            // Process.Start is synchronous, so it runs on the thread pool; the token only prevents
            // the start if it is already cancelled.
            await Task.Run(() => process.Start(), cancellationToken);
            Log.Information("Java process started on port {Port} with pid {Pid}", port, process.Id);

            // Enable process exit event and attach handler
            process.EnableRaisingEvents = true;
            // Clears only the port. The exited handle stays in _javaProcess, but IsProcessRunning
            // reads HasExited, so the next EnsureJavaProcessStarted launches a replacement.
            process.Exited += (_, _) =>
            {
                Log.Information("Java process exited with code: {ExitCode}", process.ExitCode);
                _currentPort = null;
            };

            // Stored before verification so that StopProcessImpl can find and kill this process if
            // the ping never succeeds.
            _javaProcess = process;
            _currentPort = port;

            // Verify the process is actually responding
            if (!await VerifyProcessStartupAsync(port, cancellationToken))
            {
                await StopProcessImpl(cancellationToken);
                throw new Exception("Failed to verify Java process startup");
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to start Java process");
            process.Dispose();
            // Cleared with the port, else the disposed process stays set and IsProcessRunning throws.
            _javaProcess = null;
            _currentPort = null;
            throw;
        }
    }

    /// <summary>
    /// Polls the renderer's ping endpoint. Waits are 300, 600 and 1500 ms, with timeouts of 3 s for
    /// the first try and 1 s afterwards, so a renderer that never answers is given up on after at
    /// most about 7.4 s.
    /// </summary>
    private static async Task<bool> VerifyProcessStartupAsync(int port, CancellationToken cancellationToken)
    {
        const string surePingResponse = "pong";
        var baseUrl = $"http://127.0.0.1:{port}";

        // Progressive delays for startup verification
        int[] delays = [300, 600, 1500];

        foreach (var (delay, index) in delays.Select((d, i) => (d, i)))
        {
            try
            {
                await Task.Delay(delay, cancellationToken);

                var response = await baseUrl
                    .AppendPathSegment("ping")
                    .WithTimeout(TimeSpan.FromSeconds(index == 0 ? 3 : 1))
                    .GetStringAsync(cancellationToken: cancellationToken);

                // The reply is trimmed and compared case-insensitively, so a reply of "PONG"
                // followed by a newline also counts as success.
                if (response.Trim().Equals(surePingResponse, StringComparison.OrdinalIgnoreCase))
                {
                    Log.Information("Successfully verified Java process is responding on port {Port}", port);
                    return true;
                }
            }
            catch (Exception)
            {
                // Timeouts, refused connections and cancellation are all logged here and retried.
                // Cancellation then ends the loop through the next Task.Delay.
                Log.Warning("Attempt to verify Java process failed after {Delay}ms", delay);
            }
        }

        Log.Error("Failed to verify Java process startup after all attempts");
        return false;
    }

    private async Task StopProcessAsync(CancellationToken ct)
    {
        // This check skips taking the lock when there is nothing to stop.
        if (!IsProcessRunning) return;

        using var l = await _mutex.LockAsync(); // Don't cancel lock attempt since on shutdown

        // Double check inside lock
        await StopProcessImpl(ct);
    }

    /// <summary>
    /// Callers must hold _mutex. Both StopProcessAsync and the failed-verification path in
    /// StartJavaProcessAsync already do.
    /// </summary>
    private async Task StopProcessImpl(CancellationToken ct)
    {
        if (!IsProcessRunning)
        {
            return;
        }

        var process = _javaProcess;
        if (process is null)
        {
            return;
        }

        // Clear both references before termination
        _javaProcess = null;
        _currentPort = null;

        try
        {
            // Kills the JVM together with any child processes it spawned, then waits for exit so
            // that ExitCode can be read before disposal.
            process.Kill(entireProcessTree: true);

            await process.WaitForExitAsync(ct);

            Log.Information("Java process stopped with exit code: {ExitCode}", process.ExitCode);
        }
        finally
        {
            // Cleanup resources
            process.Dispose();
        }
    }

    /// <summary>
    /// Binding to port 0 makes the OS pick a free loopback port. The listener is stopped straight
    /// away so the renderer can bind that port number.
    /// </summary>
    private static int GetRandomUnusedPort()
    {
        var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        try
        {
            listener.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }
        finally
        {
            listener.Stop();
        }
    }
}

/// <summary>
/// Input for GenerateReport. Content is the raw XML in UTF-8; the optional ids and upload date only
/// feed the PDF stamp, and IssueId is used only in logs.
/// </summary>
public class GenerateReportPayload
{
    public required byte[] Content { get; set; }
    public string? UploadId { get; set; }
    public string? DownloadId { get; set; }
    public DateTime? UploadDateUtc { get; set; }
    public required EnvoiceMessageFormat MessageFormat { get; set; }
    public long IssueId { get; set; }
}

/// <summary>
/// IsSuccess false always comes with a null DownloadedFile.
/// </summary>
public class GeneratePayloadResponse
{
    public bool IsSuccess { get; set; }
    public DownloadedFile? DownloadedFile { get; set; }
}

/// <summary>
/// The rendered PDF. Its name and MIME type come from the renderer's response headers and may be
/// null.
/// </summary>
public class DownloadedFile
{
    public required byte[] Content { get; set; }
    public string? FileName { get; set; }
    public string? MimeType { get; set; }
}
