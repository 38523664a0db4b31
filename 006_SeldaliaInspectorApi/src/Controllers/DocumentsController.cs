/*
 * HTTP endpoints under api/documents for reading message details and for listing, counting and
 * summarising invoices, replies and notices. Detail lookups are GETs keyed by a numeric id taken
 * from the query string. List, stats and count actions are POSTs that take their filters as a JSON
 * body and are tagged EndpointType.JsonAsset. Every action only forwards to a service injected for
 * that request and returns its awaited result.
 */
using System.Threading.Channels;
using Seldalia.InspectorApi.Services;
using Seldalia.InspectorApi.Services.Export;
using Seldalia.WebGenerator;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging.Abstractions;
using Serilog;

namespace Seldalia.InspectorApi.Controllers;

[ApiController]
[Route("api/documents")]
public class DocumentsController : Controller
{
    [HttpGet("get-invoice-details")]
    public async Task<InvoiceMessageDetails> GetInvoiceDetails(
        [FromServices] GetInvoiceDetails getInvoiceDetails,
        [FromQuery] long id
    ) => await getInvoiceDetails.Get(id);

    [HttpGet("get-reply-details")]
    public async Task<ReplyMessageDetails> GetReplyDetails(
        [FromServices] GetReplyDetails getReplyDetails,
        [FromQuery] long id
    ) => await getReplyDetails.Get(id);

    [HttpGet("get-notice-details")]
    public async Task<NoticeMessageDetails> GetNoticeDetails(
        [FromServices] GetNoticeDetails getNoticeDetails,
        [FromQuery] long id
    ) => await getNoticeDetails.Get(id);

    [HttpGet("get-spv-info")]
    public async Task<MessageSpvInfo> GetSpvInfo(
        [FromServices] GetMessageSpvInfo getMessageSpvInfo,
        [FromQuery] long id
    ) => await getMessageSpvInfo.Get(id);

    /// <summary>
    /// The method name says Status, but the route and service deal with signature stats. clientId
    /// is optional, so a request without it binds null, which is passed straight to
    /// GetSignatureStats.
    /// </summary>
    [HttpGet("get-signature-stats")]
    public async Task<GetSignatureStats.Response> GetSignatureStatus(
        [FromServices] GetSignatureStats getSignatureStats,
        [FromQuery] long? clientId
    ) => await getSignatureStats.Get(clientId);

    [HttpPost("list-invoices")]
    [EndpointType(EndpointType.JsonAsset)]
    public async Task<ListInvoices.Response> ListInvoices(
        [FromServices] ListInvoices listInvoices,
        [FromBody] ListInvoices.Payload payload
    ) => await listInvoices.List(payload);

    /// <summary>
    /// Stats and count take the same InvoiceCompleteFilters body type, so one filter object built
    /// by a client can drive both endpoints.
    /// </summary>
    [HttpPost("get-invoice-stats")]
    [EndpointType(EndpointType.JsonAsset)]
    public async Task<GetInvoiceStats.Response> GetInvoiceStats(
        [FromServices] GetInvoiceStats getInvoiceStats,
        [FromBody] InvoiceCompleteFilters payload
    ) => await getInvoiceStats.Get(payload);

    [HttpPost("get-invoice-count")]
    [EndpointType(EndpointType.JsonAsset)]
    public async Task<int> GetInvoiceCount(
        [FromServices] GetInvoiceCount getInvoiceCount,
        [FromBody] InvoiceCompleteFilters payload
    ) => await getInvoiceCount.Get(payload);

    [HttpPost("list-replies")]
    [EndpointType(EndpointType.JsonAsset)]
    public async Task<ListReplies.Response> ListReplies(
        [FromServices] ListReplies listReplies,
        [FromBody] ListReplies.Payload payload
    ) => await listReplies.List(payload);

    [HttpPost("list-notices")]
    [EndpointType(EndpointType.JsonAsset)]
    public async Task<ListNotices.Response> ListNotices(
        [FromServices] ListNotices listNotices,
        [FromBody] ListNotices.Payload payload
    ) => await listNotices.List(payload);
}
