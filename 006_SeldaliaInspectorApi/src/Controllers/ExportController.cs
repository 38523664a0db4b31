/*
 * HTTP endpoints under api/export that queue an export job, report its progress and cancel it,
 * each forwarding to an injected service. Progress and cancel address a job by a correlationId
 * Guid read from the query string.
 */
using Seldalia.InspectorApi.Services.Export;
using Microsoft.AspNetCore.Mvc;

namespace Seldalia.InspectorApi.Controllers;

[ApiController]
[Route("api/export")]
public class ExportController
{
    [HttpPost("queue-job")]
    public async Task<QueueExportJob.Response> QueueExport(
        [FromServices] QueueExportJob queueExportJob,
        [FromBody] QueueExportJob.Payload payload
    ) => await queueExportJob.Queue(payload);

    [HttpGet("get-job-progress")]
    public async Task<GetExportProgress.Result> GetExportProgress(
        [FromServices] GetExportProgress getExportProgress,
        [FromQuery] Guid correlationId
    ) => await getExportProgress.Get(correlationId);

    /// <summary>
    /// This is a POST, yet correlationId comes from the query string and not from the body.
    /// </summary>
    [HttpPost("cancel")]
    public async Task CancelJob(
        [FromServices] CancelExportJob cancelExportJob,
        [FromQuery] Guid correlationId
    ) => await cancelExportJob.Cancel(correlationId);
}
