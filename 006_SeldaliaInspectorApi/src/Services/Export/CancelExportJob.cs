/*
 * Cancels an export job held in the shared progress store, identified by its correlation id.
 */
using Seldalia.Envoice;

namespace Seldalia.InspectorApi.Services.Export;

[Service]
public class CancelExportJob
{
    private readonly ExporterProgressStore _progressStore;

    public CancelExportJob(ExporterProgressStore progressStore) => _progressStore = progressStore;

    public async Task Cancel(Guid correlationId)
    {
        var existing = _progressStore.GetJob(correlationId);
        // Unknown ids return quietly, so stale or repeated cancel requests do nothing.
        if (existing == null) return;

        _progressStore.Cancel(correlationId);
    }
}
