/*
 * Add, list and remove endpoints under api/watched-folders, each forwarding to its own DI service.
 */
using Seldalia.InspectorApi.Services;
using Microsoft.AspNetCore.Mvc;

namespace Seldalia.InspectorApi.Controllers;

[ApiController]
[Route("api/watched-folders")]
public class WatchedFolders
{
	[HttpPost("add")]
	public async Task Add([FromServices] AddWatchedFolders add, [FromBody] AddWatchedFolders.Payload payload)
	{
		await add.Add(payload);
	}

	[HttpGet("list")]
	public async Task<List<WatchedFolder>> List([FromServices] ListWatchedFolders list)
	{
		return await list.List();
	}

	/// <summary>
	/// Under [ApiController], this complex Payload parameter binds from the request body even
	/// without [FromBody].
	/// </summary>
	[HttpPost("remove")]
	public async Task Remove([FromServices] RemoveWatchedFolder remove, RemoveWatchedFolder.Payload payload)
	{
		await remove.Remove(payload);
	}
}
