/*
 * Cancels an import by correlation id through the shared progress store, and does nothing when the
 * store holds no job for that id.
 */
namespace Seldalia.InspectorApi.Services;

[Service]
public class CancelImportJob
{
    private readonly ImporterProgressStore _progressStore;
    
    public CancelImportJob(ImporterProgressStore progressStore)
    {
        this._progressStore = progressStore;
    }

    public async Task Cancel(Guid correlationId)
    {
        var job = this._progressStore.GetJob(correlationId);
        if (job == null)
        {
            return;
        }

        this._progressStore.Cancel(correlationId);
    }
}
