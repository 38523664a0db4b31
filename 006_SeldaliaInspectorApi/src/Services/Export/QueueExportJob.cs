/*
 * Validates a requested export and starts it in the background. Queue first resolves and creates
 * the destination directory, then loads the message ids matching the filters, and returns early
 * with WrongPath or NoEntries. It then takes the progress store's lock for at most ten seconds,
 * registers the job and launches a single-file or combined export without awaiting it. When the
 * lock wait ends in TaskCanceledException, the caller gets ExporterBusy.
 */
using Seldalia.InspectorApi.Services;
using Seldalia.Utilities;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace Seldalia.InspectorApi.Services.Export;

[Service]
public class QueueExportJob(
    ExporterProgressStore exporterProgressStore,
    IServiceProvider serviceProvider,
    GetInvoiceExportData getInvoiceExportData
)
{
    public class Response
    {
        public required Guid CorrelationId { get; set; }
        public required ResponseType Type { get; set; }
    }

    public enum ExportType
    {
        Single,
        Combined,
    }

    public enum ResponseType
    {
        Queued,
        ExporterBusy,
        WrongPath,
        NoEntries,
    }

    public class Payload
    {
        public ExportType ExportType { get; set; }
        public Guid CorrelationId { get; set; }
        public required string DestinationPath { get; set; }
        public required InvoiceCompleteFilters Filters { get; set; }
    }

    public async Task<Response> Queue(Payload payload)
    {
        var finalPath = GetFinalPath(payload.DestinationPath);
        if (finalPath == null)
        {
            return new Response { Type = ResponseType.WrongPath, CorrelationId = payload.CorrelationId };
        }

        var exportData = await getInvoiceExportData.Get(payload.Filters);
        if (!exportData.MessageIds.Any())
        {
            return new Response { Type = ResponseType.NoEntries, CorrelationId = payload.CorrelationId };
        }

        var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        try
        {
            // The lock is released when the try block ends, right after the export is launched;
            // the export then waits for this same lock, so this wait times out while another
            // export holds it.
            using var _ = await exporterProgressStore.Mutex.LockAsync(cts.Token);

            // Registering here, before the export runs, lets progress queries find the job as
            // Queued straight away.
            exporterProgressStore.EnsureQueued(payload.CorrelationId, exportData.MessageIds.Count);

            // Any value other than Single takes the combined path.
            if (payload.ExportType == ExportType.Single)
            {
                TaskUtils.Forget(serviceProvider.ExecuteScopedAsync<ExportSingleFiles>(svc =>
                    svc.Export(
                        new ExportSingleFiles.Payload
                        {
                            DestinationPath = finalPath,
                            MessageIds = exportData.MessageIds,
                            CorrelationId = payload.CorrelationId,
                        }
                    )
                ));
            }
            else
            {
                TaskUtils.Forget(serviceProvider.ExecuteScopedAsync<ExportCombinedFiles>(svc =>
                    svc.Export(
                        new ExportCombinedFiles.Payload
                        {
                            DestinationPath = finalPath,
                            MessageIds = exportData.MessageIds,
                            CorrelationId = payload.CorrelationId,
                        }
                    )
                ));
            }
        }
        catch (TaskCanceledException)
        {
            return new Response { Type = ResponseType.ExporterBusy, CorrelationId = payload.CorrelationId };
        }

        return new Response { Type = ResponseType.Queued, CorrelationId = payload.CorrelationId };
    }

    private string? GetFinalPath(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return null;
        }
        var finalPath = path.Trim();

        try
        {
            // GetFullPath resolves a relative path against the current directory, so " exports "
            // is trimmed to "exports" and becomes a folder of that name under the current
            // directory.
            var fullPath = Path.GetFullPath(finalPath);
            if (!Path.IsPathRooted(fullPath))
            {
                return null;
            }

            // Creates any missing folders and returns the full name; a directory that already
            // exists is accepted as it is.
            finalPath = Directory.CreateDirectory(fullPath).FullName;
        }
        catch (Exception)
        {
            // Invalid characters, access errors or a path that names an existing file all end here
            // and give WrongPath.
            Log.Warning("Failed finding/creating path: {Path}", path);
            return null;
        }

        return finalPath;
    }
}
