/*
 * Reads one job's snapshot from the progress store and copies its status and counters into a
 * response object; an unknown id yields Found false with no Stats.
 */
using Seldalia.Utilities;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace Seldalia.InspectorApi.Services.Export;

[Service]
public class GetExportProgress(ExporterProgressStore progressStore)
{
    public class Stats
    {
        public ExporterJobStatus Status { get; set; }

        public int TotalEntries { get; set; }
        /// <summary>
        /// Counts only files written to disk; failed renders or saves go to Errors instead.
        /// </summary>
        public int CompletedEntries { get; set; }
        public int Errors { get; set; }
    }

    public class Result
    {
        public bool Found { get; set; }
        public Stats? Stats { get; set; }
    }

    /// <summary>
    /// Nothing is awaited, so the returned task completes synchronously.
    /// </summary>
    public async Task<Result> Get(Guid correlationId)
    {
        var jobStatus = progressStore.GetJob(correlationId);
        if (jobStatus == null)
        {
            return new Result { Found = false };
        }

        return new Result
        {
            Found = true,
            Stats = new Stats
            {
                Status = jobStatus.Status,
                Errors = jobStatus.ErrorCount,
                CompletedEntries = jobStatus.DoneCount,
                TotalEntries = jobStatus.EntryCount,
            },
        };
    }
}
