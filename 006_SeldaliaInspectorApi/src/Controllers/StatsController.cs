/*
 * Stats endpoints under api/stats: four reads and one POST that rebuilds the stats. Each action
 * takes its service from DI for the request and returns that service's result, serialized by MVC.
 */
using Seldalia.InspectorApi.Services;
using Microsoft.AspNetCore.Mvc;
using Seldalia.Envoice;

namespace Seldalia.InspectorApi.Controllers;

[ApiController]
[Route("api/stats")]
public class StatsController : Controller
{
	[HttpGet("list-schemas")]
	public async Task<List<SchemaInfo>> ListSchemas([FromServices] ListSchemas listSchemas)
	{
		return await listSchemas.Get();
	}

	[HttpGet("list-values-per-path")]
	public async Task<List<ValuePerPath>> ListSchemaValuesPerPath([FromServices] ListSchemaValuesPerPath listSchemaValuesPerPath, [FromQuery] string path)
	{
		return await listSchemaValuesPerPath.List(path);
	}
	
	/// <summary>
	/// Passes the path and value query strings on to the service as given.
	/// </summary>
	[HttpGet("list-messages-by-value-path")]
	public async Task<List<ValuePathMessage>> ListMessagesByValuePath([FromServices] ListSchemaMessagesByValuePath listSchemaMessagesByValuePath, [FromQuery] string path, [FromQuery] string value)
	{
		return await listSchemaMessagesByValuePath.List(path, value);
	}

	[HttpGet("get-schema-details")]
	public async Task<string> GetSchemaDetails([FromServices] GetSchemaDetails getSchemaDetails, [FromQuery] EnvoiceFileFormat format)
	{
		return await getSchemaDetails.Get(format);
	}
	
	/// <summary>
	/// Returns no body; the request completes when Redo finishes.
	/// </summary>
	[HttpPost("redo-schema-stats")]
	public async Task RedoSchemaStats([FromServices] RedoSchemaStats redoSchemaStats)
	{
		await redoSchemaStats.Redo();
	}
}
