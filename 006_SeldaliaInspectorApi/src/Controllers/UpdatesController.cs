/*
 * Serves api/updates/get-status: it passes the caller's currentVersion query string to
 * GetUpdateStatus and returns the resulting UpdateStatus.
 */
using Seldalia.InspectorApi.Services;
using Microsoft.AspNetCore.Mvc;

namespace Seldalia.InspectorApi.Controllers;

[ApiController]
[Route("api/updates")]
public class UpdatesController : Controller
{
	[HttpGet("get-status")]
	public async Task<UpdateStatus> Get([FromQuery] string currentVersion, [FromServices] GetUpdateStatus getUpdateStatus)
	{
		return await getUpdateStatus.Get(currentVersion);
	}
}
