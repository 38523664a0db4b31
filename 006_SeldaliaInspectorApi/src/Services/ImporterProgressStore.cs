/*
 * Keeps an in-memory map from correlation id to a progress record for each import job and moves
 * jobs through Queued, CollectingFiles, Merging and Complete, or to Faulted or Canceled. Each
 * status change replaces the stored record with a `with` copy inside AddOrUpdate, and throws for
 * an id that was never queued, so EnsureQueued must come first. The copy shares the original's
 * Files dictionary and CancellationTokenSource, so per-file updates made through any copy reach
 * the stored record. CalculateStats turns one record into per-state counts and a percentage.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using Nito.AsyncEx;

namespace Seldalia.InspectorApi.Services;

/// <summary>
/// Tracks progress of all import jobs.
/// </summary>
[Service(Lifetime = ServiceLifetime.Singleton)]
public class ImporterProgressStore
{
    /// <summary>
    /// No method here takes this lock; callers that acquire it decide what it guards.
    /// </summary>
    public readonly AsyncLock Mutex = new();

    private readonly ConcurrentDictionary<Guid, ImporterJobProgress> _jobs = new();
    /// <summary>
    /// Sum of raw Stopwatch ticks spent in SetFileState and SetFileStates across all jobs, reset by
    /// EnsureQueued.
    /// </summary>
    private long _elapsedFileStats;

    public ImporterJobProgress? GetJob(Guid correlationId)
    {
        _jobs.TryGetValue(correlationId, out var job);
        return job;
    }

    public TimeSpan GetElapsed()
    {
        // Converts Stopwatch ticks to TimeSpan ticks through double so the product cannot overflow
        // a long; with a Frequency of 1,000,000,000, 2,000,000,000 ticks become 2 s.
        return TimeSpan.FromTicks((long)((double)_elapsedFileStats * TimeSpan.TicksPerSecond /
                                         Stopwatch.Frequency));
    }

    public ImporterJobProgress EnsureQueued(Guid correlationId)
    {
        // The reset happens on every call, even when the id already exists.
        _elapsedFileStats = 0; // we don't lock here since it's just an approximation anyway.
        // For an existing id the stored record comes back unchanged, so re-queuing never rewinds
        // its status.
        return _jobs.GetOrAdd(correlationId,
            cid => new ImporterJobProgress { CorrelationId = cid, Status = ImporterJobStatus.Queued, QueuedAt = DateTime.UtcNow }
        );
    }

    public void SetStarted(Guid correlationId)
    {
        // The add factory only runs for an unknown id, turning a missing job into an exception
        // instead of an insert.
        _jobs.AddOrUpdate(correlationId, 
            _ => throw new InvalidOperationException("Job not found"),
            (_, currentJob) =>
            {
                // Only Faulted is preserved; any other status, Canceled and Complete included,
                // becomes CollectingFiles.
                if (currentJob.Status == ImporterJobStatus.Faulted)
                    return currentJob;

                return currentJob with { Status = ImporterJobStatus.CollectingFiles, StartedAt = DateTime.UtcNow };
            });
    }

    public void SetMerging(Guid correlationId)
    {
        _jobs.AddOrUpdate(correlationId, 
            _ => throw new InvalidOperationException("Job not found"),
            (_, currentJob) =>
            {
                // As in SetStarted, a Faulted job keeps its status and gets no MergingAt.
                if (currentJob.Status == ImporterJobStatus.Faulted)
                    return currentJob;

                return currentJob with { Status = ImporterJobStatus.Merging, MergingAt = DateTime.UtcNow };
            });
    }

    public void SetFaulted(Guid correlationId)
    {
        _jobs.AddOrUpdate(correlationId,
            _ => throw new InvalidOperationException("Job not found"),
            (_, currentJob) =>
            {
                // The clone shares the source being disposed; Cancel returns early for Faulted, so
                // it never signals this disposed source.
                var cloned = currentJob with { Status = ImporterJobStatus.Faulted };
                currentJob.CancellationTokenSource.Dispose();
                return cloned;
            });
    }

    public void Cancel(Guid correlationId)
    {
        _jobs.AddOrUpdate(correlationId, 
            _ => throw new InvalidOperationException("Job not found"),
            (_, currentJob) =>
            {
                // Complete and Faulted are final for cancellation; other statuses signal the token
                // first, so workers watching it stop, then store Canceled.
                if (currentJob.Status is ImporterJobStatus.Complete or ImporterJobStatus.Faulted)
                    return currentJob;
                    
                // ReSharper disable once MethodHasAsyncOverload
                currentJob.CancellationTokenSource.Cancel();
                return currentJob with { Status = ImporterJobStatus.Canceled };
            });
    }

    public void SetComplete(Guid correlationId, long importJobId)
    {
        _jobs.AddOrUpdate(correlationId, 
            _ => throw new InvalidOperationException("Job not found"),
            (_, currentJob) =>
            {
                // A Faulted job is not overwritten, so it never receives an ImportJobId or
                // CompletedAt.
                if (currentJob.Status == ImporterJobStatus.Faulted)
                    return currentJob;

                return currentJob with { Status = ImporterJobStatus.Complete, ImportJobId = importJobId, CompletedAt = DateTime.UtcNow };
            });
    }

    /// <summary>
    /// Returns false for an unknown id and then adds no time; otherwise the state overwrites any
    /// earlier state for the key.
    /// </summary>
    public bool SetFileState(Guid correlationId, string fileKey, ImporterJobProgress.FileState state)
    {
        var start = Stopwatch.GetTimestamp();
        if (!_jobs.TryGetValue(correlationId, out var currentJob))
            return false;
        
        currentJob.Files.AddOrUpdate(fileKey, state, (_, _) => state);
        
        var end = Stopwatch.GetTimestamp();
        // ReSharper disable once NonAtomicCompoundOperator
        Interlocked.Add(ref _elapsedFileStats, end - start);
        return true;
    }
    
    /// <summary>
    /// The whole batch is timed as one interval; an empty key list still returns true.
    /// </summary>
    public bool SetFileStates(Guid correlationId, IEnumerable<string> fileKeys, ImporterJobProgress.FileState state)
    {
        var start = Stopwatch.GetTimestamp();
        if (!_jobs.TryGetValue(correlationId, out var currentJob))
            return false;
        
        foreach (var fileKey in fileKeys)
            currentJob.Files.AddOrUpdate(fileKey, state, (_, _) => state);
        
        var end = Stopwatch.GetTimestamp();
        // ReSharper disable once NonAtomicCompoundOperator
        Interlocked.Add(ref _elapsedFileStats, end - start);
        return true;
    }
}

public record ImporterJobProgress
{
    public enum FileState
    {
        Discovered,
        ProcessedArchive,
        ProcessedInvoice,
        ProcessedReply,
        ProcessedSignature,
        ProcessedNotice,
        ErrorFailedRead,
        ErrorFailedExtraction,
        ErrorUnknownType,
        ErrorUnsupportedType,
        ErrorGeneric,
    }
    
    /// <summary>
    /// Mutable snapshot built fresh by each CalculateStats call, so changing it does not touch the
    /// job.
    /// </summary>
    public record Stats
    {
        public ImporterJobStatus Status { get; set; }
        public int DiscoveredFiles { get; set; }
        public int ProgressPercent { get; set; }
        public ProgressProcessedCounts ProcessedCounts { get; set; } = new();
        public ProgressErrorCounts ErrorCounts { get; set; } = new();
        public long ElapsedMs { get; set; }
        
        public DateTime QueuedAt { get; init; }
        public DateTime? StartedAt { get; set; }
        public DateTime? MergingAt { get; set; }
        public DateTime? CompletedAt { get; set; }
    }
    
    public class ProgressProcessedCounts
    {
        public int Archives { get; set; }
        public int Signatures { get; set; }
        public int Invoices { get; set; }
        public int Replies { get; set; }
        public int Notices { get; set; }
        /// <summary>
        /// Recomputed on each read from the five counters.
        /// </summary>
        public int Total => Archives + Signatures + Invoices + Replies + Notices;
    }
    
    public class ProgressErrorCounts
    {
        public int FailedRead { get; set; }
        public int FailedExtraction { get; set; }
        public int UnknownType { get; set; }
        public int UnsupportedType { get; set; }
        public int Generic { get; set; }
        public int Total => FailedRead + FailedExtraction + UnknownType + UnsupportedType + Generic;
    }
    
    public Guid CorrelationId { get; init; }
    public ImporterJobStatus Status { get; init; }
    public long? ImportJobId { get; set; }
    
    public DateTime QueuedAt { get; init; }
    public DateTime? StartedAt { get; set; }
    public DateTime? MergingAt { get; set; }
    public DateTime? CompletedAt { get; set; }

    public ConcurrentDictionary<string, FileState> Files { get; } = new();
    public CancellationTokenSource CancellationTokenSource { get; init; } = new();
    
    public Stats CalculateStats()
    {
        var stats = new Stats
        {
            QueuedAt = QueuedAt, StartedAt = StartedAt, MergingAt = MergingAt, CompletedAt = CompletedAt,
            Status = Status
        };

        // Measured against the current time, so it stays 0 before start and is never frozen at
        // completion.
        if (stats.StartedAt != null)
            stats.ElapsedMs = (long)DateTime.UtcNow.Subtract(stats.StartedAt.Value).TotalMilliseconds;

        // Every key counts as discovered whatever its state; enumeration may run while writers add
        // keys, so the counts reflect that moment.
        foreach (var (_, state) in Files)
        {
            ++stats.DiscoveredFiles;
            switch (state)
            {
                case FileState.ProcessedArchive:
                    ++stats.ProcessedCounts.Archives;
                    break;
                case FileState.ProcessedInvoice:
                    ++stats.ProcessedCounts.Invoices;
                    break;
                case FileState.ProcessedReply:
                    ++stats.ProcessedCounts.Replies;
                    break;
                case FileState.ProcessedSignature:
                    ++stats.ProcessedCounts.Signatures;
                    break;
                case FileState.ProcessedNotice:
                    ++stats.ProcessedCounts.Notices;
                    break;

                case FileState.ErrorFailedRead:
                    ++stats.ErrorCounts.FailedRead;
                    break;
                case FileState.ErrorFailedExtraction:
                    ++stats.ErrorCounts.FailedExtraction;
                    break;
                case FileState.ErrorUnknownType:
                    ++stats.ErrorCounts.UnknownType;
                    break;
                case FileState.ErrorUnsupportedType:
                    ++stats.ErrorCounts.UnsupportedType;
                    break;
                case FileState.ErrorGeneric:
                    ++stats.ErrorCounts.Generic;
                    break;
                
                case FileState.Discovered: break;
                default:
                    // Reached only by a FileState value outside the named members.
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        // Collecting files fills 0–75 percent and merging the remaining 25; statuses without a
        // case below stay at 0.
        const int PercentAtCollectingFilesMax = 75;
        switch (stats.Status)
        {
            case ImporterJobStatus.Complete:
                stats.ProgressPercent = 100;
                break;
            
            case ImporterJobStatus.CollectingFiles when stats.DiscoveredFiles > 0:
            {
                // Example: 40 discovered, 10 processed and 2 errors give 12 / 40 × 75 = 22.5,
                // stored as 22; a job with no files keeps 0.
                var percent = ((stats.ProcessedCounts.Total + stats.ErrorCounts.Total) / (double)stats.DiscoveredFiles) * PercentAtCollectingFilesMax;
                stats.ProgressPercent = Math.Min(PercentAtCollectingFilesMax, (int)percent);
                break;
            }
                
            // Merging time is estimated as a quarter of the time from QueuedAt to MergingAt; a
            // zero span falls back to 1 ms. Example: merging after 80 s expects 20 s, and 10 s
            // into merging gives 0.5 × 25 = 12.5.
            case ImporterJobStatus.Merging when MergingAt is not null:
            {
                var percentRemaining = 100 - PercentAtCollectingFilesMax;
                // average that merging will take 25% of the time spent before merging
                var expectedMergeTime = MergingAt.Value.Subtract(QueuedAt).TotalMilliseconds is var queueTime and not 0 ? 
                    0.25 * queueTime : 
                    1.0;
                // if it takes even longer, cap at 100%
                var percent = (Math.Min(1.0, DateTime.UtcNow.Subtract(MergingAt.Value).TotalMilliseconds / expectedMergeTime)) * percentRemaining;
                // Continuing the example, 75 + 12 = 87; the Math.Min cap keeps this at or below
                // 100.
                stats.ProgressPercent = 100 - percentRemaining + (int)percent;
                break;
            }
        }

        return stats;
    }
}
