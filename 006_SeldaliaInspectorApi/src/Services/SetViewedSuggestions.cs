/*
 * Closes the import suggestions step and, when folders were picked, queues an import job for them,
 * reporting back the job's correlation id and queue result.
 */
using Seldalia.InspectorApi.Background;

namespace Seldalia.InspectorApi.Services;
[Service]
public class SetViewedSuggestions
{
    private readonly ManageAppSettings manageAppSettings;
    private readonly QueueImportJob queueImportJob;
    public SetViewedSuggestions(ManageAppSettings manageAppSettings, QueueImportJob queueImportJob)
    {
        this.manageAppSettings = manageAppSettings;
        this.queueImportJob = queueImportJob;
    }

    public async Task<Response> Set(Payload payload)
    {
        // Written before the empty check so that declining every suggestion still ends the step in
        // GetOnboardingStatus.
        await manageAppSettings.WriteBoolean("ViewedImportSuggestions", true);

        if (payload.ImportDirs.Count == 0) return new Response() { CorrelationId = null, QueueResponse = null };

        // Each call gets a fresh correlation id; the response echoes the id the queue returns
        // together with its response type.
        var queueResp = await queueImportJob.Queue(new()
        {
            Paths = payload.ImportDirs,
            AddToWatched = payload.AddToWatched,
            CorrelationId = Guid.NewGuid(),
            DirectoryExtensionFilter = payload.ExtensionFilter,
        });

        return new Response() { CorrelationId = queueResp.CorrelationId, QueueResponse = queueResp.Type };
    }

    public class Payload
    {
        public bool AddToWatched { get; set; }
        public required List<string> ImportDirs { get; set; } = new();
        public required List<string> ExtensionFilter { get; set; } = new();
    }

    public class Response
    {
        public required Guid? CorrelationId { get; set; }
        public required QueueImportJob.ResponseType? QueueResponse { get; set; }
    }
}
