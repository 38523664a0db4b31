/*
 * Turns each message id into a rendered file and writes the files into one destination folder,
 * counting successes and errors in the shared progress store. Export waits on the store's single
 * async lock, so these exports run one after another, and that wait can be abandoned through the
 * job's own cancellation token. DoExport then runs a producer–consumer pipeline: up to ten renders
 * at once push results into a bounded channel, and five readers drain it to disk. The job is
 * marked Complete only after the channel is closed and every reader has finished.
 */
using System.Threading.Channels;
using Seldalia.Utilities;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace Seldalia.InspectorApi.Services.Export;

[Service]
public class ExportSingleFiles(
    IServiceProvider serviceProvider,
    ExporterProgressStore progressStore,
    IHostApplicationLifetime lifetime
)
{
    public class Payload
    {
        public Guid CorrelationId { get; set; }
        public required string DestinationPath { get; set; }
        public required List<long> MessageIds { get; set; }
    }

    public async Task Export(Payload payload)
    {
        // Returns the record QueueExportJob already registered for this id, so its entry count is
        // kept; a new record is made only when none exists.
        var job = progressStore.EnsureQueued(payload.CorrelationId, payload.MessageIds.Count);

        using (await progressStore.Mutex.LockAsync(job.CancellationTokenSource.Token))
        {
            progressStore.SetStarted(payload.CorrelationId);

            // Either app shutdown or a Cancel on this job stops the export.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(
                lifetime.ApplicationStopping,
                job.CancellationTokenSource.Token
            );
            await DoExport(payload, cts.Token);
        }
    }

    private async Task DoExport(Payload payload, CancellationToken cancelToken)
    {
        // Capacity 50 with Wait makes renders pause while the savers lag, which limits how many
        // rendered files sit in memory.
        var saveChannel = Channel.CreateBounded<FileWithContent>(
            new BoundedChannelOptions(50) { FullMode = BoundedChannelFullMode.Wait }
        );

        var saveReaders = Enumerable
            .Range(1, 5)
            .Select(_ =>
                ConsumeSaveChannel(
                    payload.CorrelationId,
                    saveChannel.Reader,
                    payload.DestinationPath,
                    cancelToken
                )
            )
            .ToList();

        await Parallel.ForEachAsync(
            payload.MessageIds,
            new ParallelOptions { CancellationToken = cancelToken, MaxDegreeOfParallelism = 10 },
            async (item, ct) =>
            {
                await serviceProvider.ExecuteScopedAsync<RenderAnafInvoice>(async svc =>
                {
                    // A failed render or channel write counts one error for that id, and the loop
                    // goes on to the next id.
                    try
                    {
                        var result = await svc.Render(item);
                        await saveChannel.Writer.WriteAsync(result, ct);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error while transforming invoice {InvoiceId}", item);
                        progressStore.IncrementErrors(payload.CorrelationId);
                    }
                });
            }
        );

        // Completing the writer lets each reader's ReadAllAsync end once the channel is empty;
        // without it WhenAll would never return.
        saveChannel.Writer.Complete();
        await Task.WhenAll(saveReaders);

        progressStore.SetComplete(payload.CorrelationId);
    }

    public async Task ConsumeSaveChannel(
        Guid correlationId,
        ChannelReader<FileWithContent> saveReader,
        string destPath,
        CancellationToken cancelToken
    )
    {
        await foreach (var item in saveReader.ReadAllAsync(cancelToken))
        {
            try
            {
                var filePath = Path.Combine(destPath, item.FileName);
                var guard = new IterationGuard(50);
                var iCount = 0;
                // Tries the name as given, then name_1, name_2 and so on: with a.xml and a_1.xml
                // present, the file lands in a_2.xml.
                while (true)
                {
                    guard.Next();
                    // CreateNew takes the name at once, so two readers saving the same name cannot both see it free.
                    try
                    {
                        using (new FileStream(filePath, FileMode.CreateNew)) { }
                        break;
                    }
                    catch (IOException) when (File.Exists(filePath))
                    {
                    }

                    filePath = Path.Combine(
                        destPath,
                        $"{Path.GetFileNameWithoutExtension(item.FileName)}_{++iCount}{Path.GetExtension(item.FileName)}"
                    );
                }

                // Overwrites the empty file that reserved the name; only a successful write counts
                // as progress.
                await File.WriteAllBytesAsync(filePath, item.Content, cancelToken);
                progressStore.IncrementProgress(correlationId);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed saving file {FileName}", item.FileName);
                progressStore.IncrementErrors(correlationId);
            }
        }
    }
}
