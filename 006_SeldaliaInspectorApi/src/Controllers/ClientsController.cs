/*
 * HTTP endpoints under api/clients that list tracked clients and candidates, add a tracked client
 * from a JSON body, and ignore a candidate. Each action resolves its own service from dependency
 * injection and returns that service's awaited result.
 */
using Seldalia.InspectorApi.Services;
using Microsoft.AspNetCore.Mvc;

namespace Seldalia.InspectorApi.Controllers;

[ApiController]
[Route("api/clients")]
public class ClientsController : Controller
{
    [HttpGet("list")]
    public async Task<List<TrackedClient>> List([FromServices] ListTrackedClients listClients) =>
        await listClients.List();

    [HttpGet("list-candidates")]
    public async Task<List<ClientCandidate>> ListCandidates([FromServices] ListClientCandidates listCandidates) =>
        await listCandidates.List();

    [HttpPost("add")]
    public async Task<AddTrackedClient.Result> Add(
        [FromServices] AddTrackedClient addTrackedClient,
        [FromBody] AddTrackedClient.Payload payload
    ) => await addTrackedClient.Add(payload);

    /// <summary>
    /// Returns no body, so ASP.NET Core answers a completed call with an empty success response.
    /// </summary>
    [HttpPost("ignore")]
    public async Task Ignore(
        [FromServices] IgnoreClientCandidate ignoreClientCandidate,
        [FromBody] IgnoreClientCandidate.Payload payload
    ) => await ignoreClientCandidate.Ignore(payload);
}
