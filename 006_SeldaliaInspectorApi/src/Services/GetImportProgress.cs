/*
 * Reports progress for an import identified by correlation id, read from the shared progress
 * store. When the computed stats show the job is complete and it has a stored import job id, the
 * database summary is loaded to attach that id and its main message.
 */
using System.Text.Json;
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;

namespace Seldalia.InspectorApi.Services;

[Service]
public class GetImportProgress
{
    private readonly ImporterProgressStore _progressStore;
    private readonly GetImportJobSummary _getImportJobSummary;
    
    public GetImportProgress(ImporterProgressStore progressStore, GetImportJobSummary getImportJobSummary)
    {
        this._progressStore = progressStore;
        this._getImportJobSummary = getImportJobSummary;
    }

    public async Task<Result> Get(Guid correlationId)
    {
        var progress = this._progressStore.GetJob(correlationId);
        if (progress == null)
        {
            // An unknown id returns Found false with Stats left unset, rather than throwing.
            return new() { Found = false };
        }

        var result = new Result() { Found = true, Stats = progress.CalculateStats() };
        if (result.Stats.Status == ImporterJobStatus.Complete)
        {
            // A complete job without an import job id keeps ImportJobId and MainMessage null.
            if (progress.ImportJobId.HasValue)
            {
                var stats = await this._getImportJobSummary.Get(progress.ImportJobId.Value);
                result.ImportJobId = progress.ImportJobId.Value;
                result.MainMessage = stats.MainMessage;
            }
        }

        return result;
    }

    public class Result
    {
        public bool Found { get; set; }
        public ImporterJobProgress.Stats Stats { get; set; }
        public long? ImportJobId { get; set; }
        public GenericMessageId? MainMessage { get; set; }
    }
}
