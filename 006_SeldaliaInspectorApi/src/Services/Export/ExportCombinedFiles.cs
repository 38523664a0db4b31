/*
 * Renders a list of invoices to PDF in parallel and merges them, in list order, into one or more
 * combined PDF files in a destination folder. Export takes the progress store's mutex and links
 * the job's cancellation to application shutdown. DoExport then runs up to ten render workers that
 * feed a bounded channel, while CombinePdfsInBatches reads from it at the same time. The combiner
 * restores list order by index, appends pages and hands each 5000 items to SaveBatchToFile. Start,
 * progress, errors and completion are reported to the progress store by correlation id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Seldalia.InspectorApi.Services;
using Seldalia.InspectorApi.Services.Export;
using Seldalia.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Serilog;

namespace Seldalia.InspectorApi.Services.Export;

[Service]
public class ExportCombinedFiles(IServiceProvider serviceProvider, ExporterProgressStore progressStore, IHostApplicationLifetime lifetime)
{
    /// <summary>
    /// Index is the item's position in MessageIds, which the combiner uses to restore order; an
    /// empty Content marks an invoice whose render failed.
    /// </summary>
    public record IndexedFileWithContent(int Index, string FileName, byte[] Content);

    public async Task Export(Payload payload)
    {
        var job = progressStore.EnsureQueued(payload.CorrelationId, payload.MessageIds.Count);
        // The job is ensured before this wait, and its token lets a queued export be cancelled
        // while waiting; the lock is held until Export returns, so it covers the whole DoExport
        // run.
        using var jobLock = await progressStore.Mutex.LockAsync(job.CancellationTokenSource.Token);
        progressStore.SetStarted(payload.CorrelationId);
        // Both application shutdown and a cancel of this job stop the render workers and the
        // combiner, since both receive this token.
        using var cancelSource = CancellationTokenSource.CreateLinkedTokenSource(lifetime.ApplicationStopping, job.CancellationTokenSource.Token);
        await DoExport(payload, cancelSource.Token);
    }

    public class Payload
    {
        public Guid CorrelationId { get; set; }
        public required string DestinationPath { get; set; }
        public required List<long> MessageIds { get; set; }
    }

    private async Task DoExport(Payload payload, CancellationToken cancelToken)
    {
        // At most 50 rendered entries wait in the channel; in Wait mode a worker's WriteAsync
        // pauses until the combiner reads.
        var pdfChannel = Channel.CreateBounded<IndexedFileWithContent>(new BoundedChannelOptions(50)
        {
            FullMode = BoundedChannelFullMode.Wait
        });

        // The combiner starts before the workers and runs alongside them; awaited only after them,
        // workers would block forever once 50 entries filled the channel.
        var pdfCombinerTask = CombinePdfsInBatches(payload.CorrelationId, pdfChannel.Reader, payload.DestinationPath, payload.MessageIds.Count, cancelToken);

        // Up to 10 invoices render at once and finish in any order, so each carries its position
        // from Select to be reordered later.
        await Parallel.ForEachAsync(payload.MessageIds.Select((id, index) => new { Id = id, Index = index }), new ParallelOptions
        {
            CancellationToken = cancelToken,
            MaxDegreeOfParallelism = 10
        }, async (item, ct) =>
        {
            await ServiceHelpers.ExecuteScopedAsync<RenderAnafInvoice>(serviceProvider, async svc =>
            {
                try
                {
                    var pdfFile = await svc.Render(item.Id);
                    await pdfChannel.Writer.WriteAsync(new IndexedFileWithContent(item.Index, pdfFile.FileName, pdfFile.Content), ct);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while transforming invoice {InvoiceId}", item.Id);
                    progressStore.IncrementErrors(payload.CorrelationId);
                    // An empty entry keeps the index, so the combiner skips it and goes on to the next.
                    await pdfChannel.Writer.WriteAsync(new IndexedFileWithContent(item.Index, "", []), ct);
                }
            });
        });

        // Completing the writer ends the combiner's ReadAllAsync loop once every worker has
        // written, letting it save its last batch and return.
        pdfChannel.Writer.Complete();
        await pdfCombinerTask;

        progressStore.SetComplete(payload.CorrelationId);
    }

    /// <summary>
    /// Holds the document being filled plus what SaveBatchToFile needs to name it; a fresh instance
    /// replaces it after each saved batch.
    /// </summary>
    private class CurrentDocument
    {
        public required PdfDocument PdfDocument { get; set; }
        public int ItemCount { get; set; }
        public required int BatchNumber { get; set; }
        public required string DestinationPath { get; set; }
        public required long CorrelationStamp { get; set; }
        public required bool ExpectMultipleBatches { get; set; }
    }

    private async Task CombinePdfsInBatches(Guid correlationId, ChannelReader<IndexedFileWithContent> pdfReader, string destPath, int totalItems, CancellationToken cancelToken)
    {
        // Counts invoices, not pages: a batch is saved once 5000 invoices have been appended,
        // however many pages they hold.
        const int BatchSize = 5000;
        try
        {
            Directory.CreateDirectory(destPath);

            // Buffer for out-of-order PDFs (by index)
            var pendingPdfs = new SortedDictionary<int, IndexedFileWithContent>();

            var nextExpectedIndex = 0;
            var currentBatchNumber = 1;
            // Unix seconds taken once when combining starts, so every batch file of this export
            // shares the stamp.
            var correlationStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            // Decided from the requested count before any failures: 5000 items give one file
            // without a part number, and 5001 give partea_1 and partea_2; if failures leave 5000
            // or fewer appended, only partea_1 is written.
            var expectMultipleBatches = totalItems > BatchSize;

            var currentBatchDocument = new CurrentDocument
            {
                PdfDocument = new(),
                BatchNumber = currentBatchNumber,
                DestinationPath = destPath,
                CorrelationStamp = correlationStamp,
                ExpectMultipleBatches = expectMultipleBatches
            };

            await foreach (var indexedPdf in pdfReader.ReadAllAsync(cancelToken))
            {
                try
                {
                    // Add throws on a duplicate index, which the catch below logs. Example:
                    // entries arrive as 2, 0, 1; 2 is only buffered, 0 is appended and the loop
                    // stops at the missing 1, then 1 arrives and 1 and 2 are appended.
                    pendingPdfs.Add(indexedPdf.Index, indexedPdf);

                    // Process all PDFs in the correct order
                    // continue with the extra PDF in the current document, if below BatchSize
                    while (pendingPdfs.TryGetValue(nextExpectedIndex, out var nextPdf))
                    {
                        // Taken off before it is opened, so a PDF that fails is not tried again.
                        pendingPdfs.Remove(nextExpectedIndex);
                        nextExpectedIndex++;
                        // Empty content is a failed render its worker already counted as an error,
                        // so it is skipped without touching ItemCount or progress.
                        if (nextPdf.Content.Length == 0)
                        {
                            continue;
                        }

                        try
                        {
                            using var ms = new MemoryStream(nextPdf.Content);
                            // Import mode is what lets PdfSharp copy these pages into another
                            // document.
                            using var pdf = PdfReader.Open(ms, PdfDocumentOpenMode.Import);
                            for (var i = 0; i < pdf.PageCount; i++)
                            {
                                currentBatchDocument.PdfDocument.AddPage(pdf.Pages[i]);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Failed processing PDF file {FileName}", nextPdf.FileName);
                            progressStore.IncrementErrors(correlationId);
                            continue;
                        }

                        currentBatchDocument.ItemCount++;
                        progressStore.IncrementProgress(correlationId);

                        // Save the current batch if we've reached BatchSize
                        if (currentBatchDocument.ItemCount >= BatchSize)
                        {
                            if (!SaveBatchToFile(currentBatchDocument))
                            {
                                // if saving failed, increment error count by the number of items in batch
                                progressStore.IncrementErrors(correlationId, currentBatchDocument.ItemCount);
                            }

                            // The document is disposed whether or not the save succeeded, and
                            // numbering continues with a fresh one.
                            currentBatchDocument.PdfDocument.Dispose();
                            currentBatchNumber++;
                            currentBatchDocument = new CurrentDocument
                            {
                                PdfDocument = new(),
                                BatchNumber = currentBatchNumber,
                                DestinationPath = destPath,
                                CorrelationStamp = correlationStamp,
                                ExpectMultipleBatches = expectMultipleBatches
                            };
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed processing PDF file {FileName}", indexedPdf.FileName);
                    // a failure outside a single PDF: the items of the current document count as errors
                    progressStore.IncrementErrors(correlationId, currentBatchDocument.ItemCount);
                }
            }

            // Save any remaining pages in the final batch.
            if (currentBatchDocument.ItemCount > 0)
            {
                // A remainder of zero, as when every item failed or the count ended on a multiple
                // of 5000, writes no final file.
                if (!SaveBatchToFile(currentBatchDocument))
                {
                    progressStore.IncrementErrors(correlationId, currentBatchDocument.ItemCount);
                }
            }

            currentBatchDocument.PdfDocument.Dispose();
        }
        catch (Exception ex)
        {
            // Catching here lets the combiner task finish normally, so awaiting it in DoExport
            // does not throw; such a failure counts as one error.
            Log.Error(ex, "Failed to combine PDFs for correlation {CorrelationId}", correlationId);
            progressStore.IncrementErrors(correlationId);
        }
    }
    
    private bool SaveBatchToFile(CurrentDocument currentDocument)
    {
        string BuildFilePath(int attemptIdx)
        {
            // Example: with multiple batches, batch 2 and attempt 1, the parts join as
            // facturi_combinate_{stamp}_partea_2__1.pdf, since the attempt part brings its own
            // underscore.
            var parts = new List<string> { $"facturi_combinate_{currentDocument.CorrelationStamp}" };
            // append part number, if expecting multiple batches
            if (currentDocument.ExpectMultipleBatches)
            {
                parts.Add($"partea_{currentDocument.BatchNumber}");
            }

            // append attempt index to file, only if file exists
            if (attemptIdx > 0)
            {
                parts.Add($"_{attemptIdx}");
            }

            var name = string.Join("_", parts) + ".pdf";
            return Path.Combine(currentDocument.DestinationPath, name);
        }

        try
        {
            var filePath = BuildFilePath(0);
            
            // Each name already taken advances the guard created with 50 before the next suffix is
            // tried, which bounds the probing loop.
            var guard = new IterationGuard(50);
            var attempt = 0;
            while(File.Exists(filePath))
            {
                guard.Next();
                filePath = BuildFilePath(++attempt);
            }

            // Any exception from probing, opening or saving is logged and returns false, so the
            // caller counts the whole batch as errors.
            using var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
            using var memStream = new MemoryStream();
            currentDocument.PdfDocument.Save(memStream, false); // Save PDF, keep the stream open
            memStream.Position = 0;
            memStream.CopyTo(fs);
            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to save batch {BatchNumber} for correlation {CorrelationId}", currentDocument.BatchNumber, currentDocument.CorrelationStamp);
            return false;
        }
    }
}
