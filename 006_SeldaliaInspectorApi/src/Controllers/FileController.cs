/*
 * HTTP endpoints under api/files that list a message's files and serve or extract a single generic
 * file. Both generic-file actions receive a GenericFileMeta as a JSON string in the query and
 * deserialize it with web defaults, which means camelCase and case-insensitive names. They then
 * pass it to a service: render returns the bytes inline, and extract returns a string.
 */
using System.Net.Mime;
using System.Text.Json;
using System.Threading.Channels;
using Seldalia.InspectorApi.Services;
using Seldalia.Utilities;
using Seldalia.WebGenerator;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging.Abstractions;
using Serilog;

namespace Seldalia.InspectorApi.Controllers;

[ApiController]
[Route("api/files")]
public class FileController : Controller
{
    /// <summary>
    /// messageId has no source attribute, so for this simple type on a GET the binder reads it from
    /// route or query values.
    /// </summary>
    [HttpGet("list-for-message")]
    public async Task<ListMessageFiles.Result> ListForInvoice(
        [FromServices] ListMessageFiles listMessageFiles,
        long messageId
    ) => await listMessageFiles.List(messageId);

    [HttpGet("render-generic-file")]
    [EndpointType(EndpointType.Blob)]
    public async Task<ActionResult> RenderGenericFile(
        [FromServices] ReadGenericFile readGenericFile,
        [FromQuery] string serializedFileMeta
    )
    {
        // The JSON text null deserializes to null without throwing and is caught by the check that
        // follows. Malformed JSON throws JsonException at this call.
        var meta = JsonSerializer.Deserialize<GenericFileMeta>(serializedFileMeta, JsonSerializerOptions.Web);
        Guard.NotNull(meta);

        var file = await readGenericFile.Read(meta);

        // Inline=true writes an inline disposition rather than an attachment, so a browser
        // displays the file instead of downloading it.
        var res = new ContentDisposition { FileName = file.FileName, Inline = true };

        Response.Headers.ContentDisposition = res.ToString();
        return new FileContentResult(file.Content, file.MimeType);
    }

    [HttpGet("extract-generic-file")]
    [EndpointType(EndpointType.Blob)]
    public async Task<string> ExtractGenericFile(
        [FromServices] ExtractGenericFile extractGenericFile,
        [FromQuery] string serializedFileMeta
    )
    {
        var meta = JsonSerializer.Deserialize<GenericFileMeta>(serializedFileMeta, JsonSerializerOptions.Web);
        Guard.NotNull(meta);

        return await extractGenericFile.Extract(meta);
    }
}
