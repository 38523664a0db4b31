/*
 * A shared server is given two import jobs, and the documents endpoints are checked against them.
 * The checks cover invoice lists, counts and per-currency stats, details of invoices, replies and
 * notices, each invoice filter, and each sort field. ImportedArchive runs both jobs in its
 * constructor and is used as a class fixture, so each test class that takes it gets one server of
 * its own. Several tests send the same filters to list-invoices, get-invoice-count and
 * get-invoice-stats and require matching answers. Unknown ids given to the details endpoints or to
 * the client filter give status 500.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;

namespace Seldalia.Tests;

/// <summary>
/// Job 1 imports the test archive folder; job 2 a EUR invoice (with its RON VAT total) to a CNP buyer whose number
/// holds % and _, and a reply to invoice 4100000001.
/// </summary>
public sealed class ImportedArchive : IDisposable
{
    public InspectorServer Server { get; } = new();

    public ImportedArchive()
    {
        // The constructor cannot await, so it blocks on each job. Job 1 must finish before job 2
        // starts so that the job ids are 1 and 2.
        ImportJob.Run(Server, TestData.ImportFolder()).Wait();
        var dir = Directory.CreateTempSubdirectory("import-").FullName;
        // Every RON in the sample is replaced first, currencyID attributes included, so the
        // invoice becomes EUR. The extra TaxTotal is inserted afterwards and so keeps its RON
        // currency. The new dates place this invoice apart from the others in the date filters.
        File.WriteAllBytes(Path.Combine(dir, "4100000008.xml"), Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(TestData.Ubl("invoice.xml"))
            .Replace("SLD-2024-0042", "SLD_2024%0045").Replace("RON", "EUR").Replace("42075190", "1850315400010")
            .Replace("CLIENT DEMO SRL", "ION POPESCU").Replace("2024-03-15", "2024-05-02").Replace("2024-04-14", "2024-06-01")
            .Replace("</cac:TaxTotal>", """</cac:TaxTotal><cac:TaxTotal><cbc:TaxAmount currencyID="RON">937.50</cbc:TaxAmount></cac:TaxTotal>""")));
        // The reply is pointed at upload 4100000001, an archive invoice, so one reply links to an
        // invoice. The job 1 reply targets 5012345678, which is not among the imported invoices.
        File.WriteAllText(Path.Combine(dir, "4100000007.xml"), File.ReadAllText(Path.Combine(TestData.Dir, "ubl", "reply.xml"))
            .Replace("index_incarcare=\"5012345678\"", "index_incarcare=\"4100000001\""));
        ImportJob.Run(Server, dir).Wait();
    }

    /// <summary>
    /// Returns the documentId of each invoice in list order for a list-invoices payload, which may
    /// hold filters, importJobId or clientId.
    /// </summary>
    public async Task<List<string>> Numbers(object payload) =>
        (await Server.Post<JsonNode>("api/documents/list-invoices", payload))["invoices"]!.AsArray().Select(r => (string)r!["documentId"]!).ToList();

    public void Dispose() => Server.Dispose();
}

public class DocumentsTests(ImportedArchive archive) : IClassFixture<ImportedArchive>
{
    private readonly InspectorServer server = archive.Server;

    [Fact]
    public async Task Invoice_list_count_and_stats_agree_and_details_show_the_parsed_invoice()
    {
        var filters = new { filters = new { issueDate = new { start = "2024-03-01" } } };
        var list = await server.Post<JsonNode>("api/documents/list-invoices", filters);
        var invoices = list["invoices"]!.AsArray();
        // The start date alone is an open-ended range; five invoices are on or after it, and the
        // count endpoint must agree.
        Assert.Equal(5, invoices.Count);
        Assert.Equal(5, await server.Post<int>("api/documents/get-invoice-count", filters));
        Assert.Equal(3, list["parties"]!.AsArray().Select(r => (string)r!["key"]!).Distinct().Count());

        var stats = await server.Post<JsonNode>("api/documents/get-invoice-stats", filters);
        Assert.Equal(5, (int)stats["totalCount"]!);
        var byCurrency = stats["statsByCurrency"]!.AsArray().ToDictionary(r => (string)r!["currency"]!, r => ((int)r!["count"]!, (double)r["payableAmount"]!["total"]!));
        // The RON bucket must equal the sum of the RON payable amounts in the list. Four RON
        // invoices plus the one EUR invoice make the total of 5.
        Assert.Equal((4, invoices.Where(r => (string)r!["documentCurrencyCode"]! == "RON").Sum(r => (double)r!["payableAmount"]!)), byCurrency["RON"]);
        // The EUR invoice keeps the sample's 1300 payable amount, since only its currency codes
        // were replaced. It is totalled in its own currency and not in RON.
        Assert.Equal((1, 1300.0), byCurrency["EUR"]);

        // The messageId taken from the list is the id the details endpoint expects.
        var id = (long)invoices.Single(r => (string)r!["documentId"]! == "SLD-2024-0042")!["messageId"]!;
        var details = await server.Get<JsonNode>($"api/documents/get-invoice-details?id={id}");
        var invoice = details["invoice"]!;
        Assert.Equal(("EXEMPLU SOFTWARE SRL", "CLIENT DEMO SRL", 1300.0), ((string)invoice["seller"]!["legalName"]!, (string)invoice["buyer"]!["legalName"]!, (double)invoice["totals"]!["payableAmount"]!));
        Assert.Equal(4, invoice["lines"]!.AsArray().Count);
        Assert.Equal(new[] { 19.0, 9.0 }, invoice["taxBreakdown"]!["taxSubtotals"]!.AsArray().Select(r => (double)r!["percent"]!));
        // The city is returned as an object with a value. The code SECTOR1 in the XML resolves to
        // the name shown here, as EnvoiceTests also checks.
        Assert.Equal("Sector 1", (string)invoice["seller"]!["address"]!["city"]!["value"]!);
        // The one reply is the job 2 reply that was pointed at this invoice's upload.
        Assert.Single(details["replies"]!.AsArray());
        Assert.Equal(HttpStatusCode.InternalServerError, (await server.Http.GetAsync("api/documents/get-invoice-details?id=999")).StatusCode);
    }

    [Fact]
    public async Task Replies_and_notices_are_listed_and_read()
    {
        var replies = (await server.Post<JsonNode>("api/documents/list-replies", new { }))["items"]!.AsArray();
        Assert.Equal(2, replies.Count);
        // Only the job 2 reply matches an imported invoice. The job 1 reply has a null invoiceId
        // because its target upload is not in the archive.
        var answered = replies.Single(r => r!["invoiceId"] != null)!;
        Assert.Equal(("SLD-2024-0042", "CLIENT DEMO SRL"), ((string)answered["invoiceDocumentId"]!, (string)answered["buyer"]!["legalName"]!));
        var jobOne = (await server.Post<JsonNode>("api/documents/list-replies", new { importJobId = 1 }))["items"]!.AsArray();
        Assert.Equal("5012345678", (string)jobOne.Single()!["targetUploadId"]!);

        var reply = await server.Get<JsonNode>($"api/documents/get-reply-details?id={answered["messageId"]}");
        Assert.Equal(("4100000001", "EXEMPLU SOFTWARE SRL"), ((string)reply["targetInvoice"]!["uploadId"]!, (string)reply["targetInvoice"]!["seller"]!["legalName"]!));

        var notice = (await server.Post<JsonNode>("api/documents/list-notices", new { }))["items"]!.AsArray().Single()!;
        Assert.Equal("EXEMPLU SOFTWARE SRL", (string)notice["party"]!["legalName"]!);
        var details = await server.Get<JsonNode>($"api/documents/get-notice-details?id={notice["messageId"]}");
        Assert.Contains("BR-CO-15", (string)details["errors"]!.AsArray().Single()!);
        // The notice reports the upload id of the document it rejected. The onboarding test uses
        // this same value to make its copy distinct.
        Assert.Equal("5012345679", (string)details["embeddedUploadId"]!);

        foreach (var url in new[] { "get-reply-details", "get-notice-details" })
            Assert.Equal(HttpStatusCode.InternalServerError, (await server.Http.GetAsync($"api/documents/{url}?id=999")).StatusCode);
    }

    /// <summary>
    /// Each payload must select exactly the listed numbers, and the count endpoint must give the
    /// same number. The "%" and "_2024" searches match only SLD_2024%0045, so both characters match
    /// literally; "_" must not match the "-" in the other numbers. "eur" shows that the currency
    /// match ignores case. "0005" matches part of an upload id. An empty expectation splits to no
    /// numbers.
    /// </summary>
    [Theory]
    [InlineData("""{"quickSearch":"%"}""", "SLD_2024%0045")]
    [InlineData("""{"general":{"number":"_2024"}}""", "SLD_2024%0045")]
    [InlineData("""{"general":{"documentType":381}}""", "SLD-2024-0051")]
    [InlineData("""{"general":{"currency":"eur"}}""", "SLD_2024%0045")]
    [InlineData("""{"general":{"withExternalCurrency":true}}""", "SLD_2024%0045")]
    [InlineData("""{"general":{"withAttachments":true}}""", "SLD-2024-0042,SLD-2024-0043,SLD-2024-0044,SLD_2024%0045")]
    [InlineData("""{"general":{"withReplies":true}}""", "SLD-2024-0042")]
    [InlineData("""{"general":{"signatureStatus":0}}""", "SLD-2024-0042")]
    [InlineData("""{"general":{"signatureStatus":1}}""", "SLD-2024-0043,SLD-2024-0044,SLD-2024-0051,SLD_2024%0045")]
    [InlineData("""{"general":{"uploadId":"0005","downloadId":"3100000003"}}""", "SLD-2024-0043")]
    [InlineData("""{"general":{"attachmentType":0}}""", "")]
    [InlineData("""{"buyer":{"keyType":2}}""", "SLD_2024%0045")]
    [InlineData("""{"buyer":{"fiscalId":"1850315"}}""", "SLD_2024%0045")]
    [InlineData("""{"buyer":{"name":"demo"},"seller":{"tradeRegistryId":"J40/","keyType":1}}""", "SLD-2024-0042,SLD-2024-0043,SLD-2024-0044,SLD-2024-0051")]
    [InlineData("""{"issueDate":{"start":"2024-03-16","stop":"2024-04-30"}}""", "SLD-2024-0051")]
    [InlineData("""{"dueDate":{"start":"2024-05-01"}}""", "SLD_2024%0045")]
    [InlineData("""{"uploadDate":{"stop":"2000-01-01"}}""", "")]
    public async Task Each_filter_narrows_the_invoices(string filters, string expected)
    {
        var numbers = await archive.Numbers(new { filters = JsonNode.Parse(filters) });
        Assert.Equal(expected.Split(',', StringSplitOptions.RemoveEmptyEntries), numbers.Order(StringComparer.Ordinal));
        Assert.Equal(numbers.Count, await server.Post<int>("api/documents/get-invoice-count", new { filters = JsonNode.Parse(filters) }));
    }

    [Fact]
    public async Task Import_job_and_client_filters_narrow_the_invoices()
    {
        // Job 2 also imported a reply, but only its one invoice is listed.
        Assert.Equal(new[] { "SLD_2024%0045" }, await archive.Numbers(new { importJobId = 2 }));
        var response = await server.Http.PostAsJsonAsync("api/documents/list-invoices", new { clientId = 999 });
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
    }

    [Theory]
    [InlineData("documentId")]
    [InlineData("issueDate")]
    [InlineData("dueDate")]
    [InlineData("uploadId")]
    [InlineData("downloadId")]
    [InlineData("documentType")]
    [InlineData("documentCurrencyCode")]
    [InlineData("replyCount")]
    [InlineData("lineTotal")]
    [InlineData("hasValidSignature")]
    public async Task Sorting_orders_the_invoices_by_the_named_field(string field)
    {
        // The ascending result must already be in Comparer order, and the descending result must
        // be its exact reverse. Values are compared rather than rows, so ties do not make the
        // check fail.
        var ascending = await Values(0);
        Assert.Equal(ascending.Order(Comparer), ascending);
        Assert.Equal(ascending.Order(Comparer).Reverse(), await Values(1));
        // At least two distinct values are required, so a field that is constant over all invoices
        // cannot pass without being sorted.
        Assert.True(ascending.Distinct().Count() > 1);

        // A field missing from a row becomes "", which sorts first in ordinal order.
        async Task<List<string>> Values(int direction) =>
            (await server.Post<JsonNode>("api/documents/list-invoices", new { sorting = new { orderField = field, direction } }))["invoices"]!
            .AsArray().Select(r => r![field]?.ToJsonString() ?? "").ToList();
    }

    /// <summary>
    /// JSON texts of numbers compare by value, others ordinally (ISO dates, quoted strings, false before true).
    /// </summary>
    private static readonly Comparer<string> Comparer = Comparer<string>.Create((a, b) =>
        double.TryParse(a, out var x) && double.TryParse(b, out var y) ? x.CompareTo(y) : string.CompareOrdinal(a, b));
}
