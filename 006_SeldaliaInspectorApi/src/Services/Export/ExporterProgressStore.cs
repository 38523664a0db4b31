/*
 * Keeps the progress of every export job in memory, keyed by correlation id, together with the
 * async lock that exporters and the queueing code share. Records are treated as snapshots: each
 * change builds a copy with a `with` expression and swaps it in through AddOrUpdate, so GetJob
 * returns one consistent version. Every mutator except EnsureQueued throws
 * InvalidOperationException for an unknown id, because its add factory throws. No update other
 * than SetFaulted changes a Faulted job, and entries stay in the dictionary for the life of this
 * singleton.
 */
using System.Collections.Concurrent;
using Seldalia.Utilities;
using Nito.AsyncEx;
using Serilog;

namespace Seldalia.InspectorApi.Services.Export;

[Service(Lifetime = ServiceLifetime.Singleton)]
public class ExporterProgressStore
{
    /// <summary>
    /// Held by QueueExportJob while it registers a job and by ExportSingleFiles for a whole export,
    /// so single-file exports run one at a time and queueing waits behind a running export.
    /// </summary>
    public readonly AsyncLock Mutex = new();
    private readonly ConcurrentDictionary<Guid, ExporterJobProgress> _jobs = new();

    public ExporterJobProgress EnsureQueued(Guid correlationId, int entryCount)
    {
        // GetOrAdd keeps an existing record, so a second call with the same id ignores the new
        // entryCount.
        return _jobs.GetOrAdd(correlationId, cid => new ExporterJobProgress
        {
            CorrelationId = cid,
            Status = ExporterJobStatus.Queued,
            QueuedAt = DateTime.UtcNow,
            EntryCount = entryCount,
        });
    }

    public void SetStarted(Guid correlationId)
    {
        _jobs.AddOrUpdate(
            correlationId,
            _ => throw new InvalidOperationException("Job not found"),
            (_, currentJob) =>
            {
                if (currentJob.Status == ExporterJobStatus.Faulted)
                    return currentJob;

                // A `with` copy keeps the same CancellationTokenSource reference, so tokens taken
                // from earlier snapshots still see a later Cancel.
                return currentJob with
                {
                    Status = ExporterJobStatus.Running,
                    StartedAt = DateTime.UtcNow,
                };
            }
        );
    }

    public void IncrementProgress(Guid correlationId)
    {
        _jobs.AddOrUpdate(
            correlationId,
            _ => throw new InvalidOperationException("Job not found"),
            (_, currentJob) =>
            {
                if (currentJob.Status == ExporterJobStatus.Faulted)
                    return currentJob;

                return currentJob with
                {
                    DoneCount = currentJob.DoneCount + 1,
                };
            }
        );
    }

    public void IncrementErrors(Guid correlationId, int byVal = 1)
    {
        _jobs.AddOrUpdate(
            correlationId,
            _ => throw new InvalidOperationException("Job not found"),
            (_, currentJob) =>
            {
                if (currentJob.Status == ExporterJobStatus.Faulted)
                    return currentJob;

                return currentJob with
                {
                    ErrorCount = currentJob.ErrorCount + byVal,
                };
            }
        );
    }

    public void SetComplete(Guid correlationId)
    {
        _jobs.AddOrUpdate(
            correlationId,
            _ => throw new InvalidOperationException("Job not found"),
            (_, currentJob) =>
            {
                // Canceled is not checked here, so a canceled job that reaches SetComplete ends up
                // Complete.
                if (currentJob.Status == ExporterJobStatus.Faulted)
                    return currentJob;

                return currentJob with
                {
                    Status = ExporterJobStatus.Complete,
                    CompletedAt = DateTime.UtcNow,
                };
            }
        );
    }

    public void SetFaulted(Guid correlationId)
    {
        _jobs.AddOrUpdate(
            correlationId,
            _ => throw new InvalidOperationException("Job not found"),
            (_, currentJob) =>
            {
                var newJob = currentJob with
                {
                    Status = ExporterJobStatus.Faulted,
                };
                // Disposes the source that the old and new snapshots share, so the faulted
                // record's token source can no longer be used.
                currentJob.CancellationTokenSource.Dispose();
                return newJob;
            }
        );
    }

    public void Cancel(Guid correlationId)
    {
        _jobs.AddOrUpdate(
            correlationId,
            _ => throw new InvalidOperationException("Job not found"),
            (_, currentJob) =>
            {
                // Finished or faulted jobs are returned unchanged; any other job has its token
                // triggered and becomes Canceled.
                if (
                    currentJob.Status == ExporterJobStatus.Complete
                    || currentJob.Status == ExporterJobStatus.Faulted
                )
                    return currentJob;

                currentJob.CancellationTokenSource.Cancel();
                return currentJob with { Status = ExporterJobStatus.Canceled };
            }
        );
    }

    public ExporterJobProgress? GetJob(Guid correlationId)
    {
        // Returns null for an id that was never queued.
        _jobs.TryGetValue(correlationId, out var job);
        return job;
    }
}

public record ExporterJobProgress
{
    public Guid CorrelationId { get; init; }
    /// <summary>
    /// Set once from the message id count when the job is queued.
    /// </summary>
    public int EntryCount { get; set; } = 0;
    public int DoneCount { get; set; } = 0;
    public int ErrorCount { get; set; } = 0;
    public ExporterJobStatus Status { get; init; }
    public DateTime QueuedAt { get; init; }
    public DateTime? StartedAt { get; set; }
    public DateTime? CompletedAt { get; set; }
    public CancellationTokenSource CancellationTokenSource { get; init; } = new();
}
