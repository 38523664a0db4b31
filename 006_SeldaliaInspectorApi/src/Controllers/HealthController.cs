/*
 * Liveness probe: GET api/health/ping returns the literal string pong and calls no service.
 */
using Seldalia.InspectorApi.Services;
using Microsoft.AspNetCore.Mvc;

namespace Seldalia.InspectorApi.Controllers;

[ApiController]
[Route("api/health")]
public class HealthController : Controller
{
    [HttpGet("ping")]
    public async Task<string> Ping() => "pong";
}
