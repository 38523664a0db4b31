/*
 * HTTP endpoints under api/import that list import jobs and their errors, queue a job, follow its
 * progress and summary, and cancel it. Progress and cancel identify a job by a correlationId Guid,
 * while error listing and summary take numeric ids. Every action forwards to a service injected
 * per request.
 */
using Seldalia.InspectorApi.Services;
using Microsoft.AspNetCore.Mvc;

namespace Seldalia.InspectorApi.Controllers;

[ApiController]
[Route("api/import")]
public class ImportController : Controller
{
    [HttpGet("list-jobs")]
    public async Task<List<ImportJobSummary>> ListJobs([FromServices] ListImportJobs listImportJobs) =>
        await listImportJobs.List();

    [HttpGet("list-job-errors")]
    public async Task<List<ImportErrorSummary>> ListJobErrors(
        [FromServices] ListImportJobErrors listImportJobErrors,
        [FromQuery] long importJobId
    ) => await listImportJobErrors.List(importJobId);

    [HttpPost("queue-job")]
    public async Task<QueueImportJob.Response> QueueImport(
        [FromServices] QueueImportJob queueImportJob,
        [FromBody] QueueImportJob.Payload payload
    ) => await queueImportJob.Queue(payload);

    [HttpGet("get-job-progress")]
    public async Task<GetImportProgress.Result> GetImportProgress(
        [FromServices] GetImportProgress getImportProgress,
        [FromQuery] Guid correlationId
    ) => await getImportProgress.Get(correlationId);

    /// <summary>
    /// Takes a groupId, not an import job id, so this lookup is keyed differently from
    /// list-job-errors.
    /// </summary>
    [HttpGet("get-job-summary")]
    public async Task<GetImportJobSummary.Result> GetSummary(
        [FromServices] GetImportJobSummary getImportJobSummary,
        [FromQuery] long groupId
    ) => await getImportJobSummary.Get(groupId);

    /// <summary>
    /// A POST that reads its correlationId from the query string and returns an empty success body.
    /// </summary>
    [HttpPost("cancel")]
    public async Task CancelJob(
        [FromServices] CancelImportJob cancelImportJob,
        [FromQuery] Guid correlationId
    ) => await cancelImportJob.Cancel(correlationId);
}
