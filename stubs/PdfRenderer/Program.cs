// Stand-in for the Java PDF renderer that AnafReportingProcess starts through {jreDir}/bin/java.exe (a host
// program not to be had here; jre/bin/java.exe is the stand-in launcher). It takes the renderer's options
// (-p PORT -j JASPER_DIR -pid PARENT_PID -prl REPORT_VERSION), serves GET /ping ("pong") and POST /generate-report
// (multipart: file = the UBL invoice or credit note XML, docType, reportVersion, stampJson = JSON array of stamp
// lines) on 127.0.0.1:PORT, and answers with a one-page PDF made with PDFsharp from the posted XML: document id,
// issue date, parties, total and the stamp lines. It stops once the parent process is gone.
using System.Diagnostics;
using System.Text.Json;
using System.Xml.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

var options = new Dictionary<string, string>();
for (var i = 0; i + 1 < args.Length; i += 2)
    options[args[i]] = args[i + 1];
if (!options.TryGetValue("-p", out var port))
{
    Console.Error.WriteLine("usage: PdfRenderer -p PORT [-j JASPER_DIR] [-pid PARENT_PID] [-prl REPORT_VERSION]");
    return 2;
}

GlobalFontSettings.FontResolver = new DejaVuFontResolver();
var builder = WebApplication.CreateSlimBuilder();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

app.MapGet("/ping", () => "pong");
app.MapPost("/generate-report", async (HttpRequest request) =>
{
    if (!request.HasFormContentType)
        return Results.BadRequest("multipart form expected");
    var form = await request.ReadFormAsync();
    var file = form.Files["file"];
    var docType = form["docType"].ToString();
    if (file == null || docType is not ("Invoice" or "CreditNote"))
        return Results.BadRequest("file and docType (Invoice or CreditNote) are required");

    XDocument xml;
    try
    {
        await using var stream = file.OpenReadStream();
        xml = await XDocument.LoadAsync(stream, LoadOptions.None, request.HttpContext.RequestAborted);
    }
    catch (System.Xml.XmlException ex)
    {
        return Results.BadRequest($"bad XML: {ex.Message}");
    }

    if (xml.Root?.Name.LocalName != docType)
        return Results.BadRequest($"the XML is no {docType}");
    var stampJson = form["stampJson"].ToString();
    var stamp = string.IsNullOrEmpty(stampJson) ? [] : JsonSerializer.Deserialize<List<string?>>(stampJson) ?? [];
    return Results.File(Report.Render(xml.Root, docType, stamp.OfType<string>().ToList()), "application/pdf");
});

if (options.TryGetValue("-pid", out var pid))
{
    _ = Task.Run(async () =>
    {
        using var parent = Process.GetProcessById(int.Parse(pid));
        await parent.WaitForExitAsync();
        await app.StopAsync();
    });
}

await app.RunAsync();
return 0;

static class Report
{
    private static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
    private static readonly XNamespace Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";

    /// <summary>
    /// One A4 page; the document's title is "{docType} {id}" and its subject the stamp lines.
    /// </summary>
    public static byte[] Render(XElement doc, string docType, List<string> stamp)
    {
        string Party(string role)
        {
            var party = doc.Element(Cac + role)?.Element(Cac + "Party");
            var name = party?.Element(Cac + "PartyLegalEntity")?.Element(Cbc + "RegistrationName")?.Value;
            var fiscalId = party?.Element(Cac + "PartyTaxScheme")?.Element(Cbc + "CompanyID")?.Value
                ?? party?.Element(Cac + "PartyLegalEntity")?.Element(Cbc + "CompanyID")?.Value;
            return $"{name} ({fiscalId})";
        }

        var id = doc.Element(Cbc + "ID")?.Value;
        var total = doc.Element(Cac + "LegalMonetaryTotal")?.Element(Cbc + "PayableAmount");
        var lines = new List<string>
        {
            $"Data emiterii: {doc.Element(Cbc + "IssueDate")?.Value}",
            $"Furnizor: {Party("AccountingSupplierParty")}",
            $"Client: {Party("AccountingCustomerParty")}",
            $"Total de plata: {total?.Value} {total?.Attribute("currencyID")?.Value}",
        };

        using var document = new PdfDocument();
        document.Info.Title = $"{docType} {id}";
        document.Info.Subject = string.Join("; ", stamp);
        var page = document.AddPage();
        using (var gfx = XGraphics.FromPdfPage(page))
        {
            var font = new XFont("DejaVu Sans", 11);
            var y = 60.0;
            foreach (var line in stamp)
                gfx.DrawString(line, new XFont("DejaVu Sans", 8), XBrushes.DimGray, new XPoint(page.Width.Point - 230, y += 12));
            gfx.DrawString($"{(docType == "Invoice" ? "Factura" : "Nota de creditare")} {id}", new XFont("DejaVu Sans", 18), XBrushes.Black, new XPoint(50, y += 40));
            y += 10;
            foreach (var line in lines)
                gfx.DrawString(line, font, XBrushes.Black, new XPoint(50, y += 20));
        }

        using var ms = new MemoryStream();
        document.Save(ms);
        return ms.ToArray();
    }
}

/// <summary>
/// PDFsharp on Linux has no system fonts of its own: every face is DejaVu Sans from fonts-dejavu-core.
/// </summary>
class DejaVuFontResolver : IFontResolver
{
    public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) => new("DejaVuSans");

    public byte[] GetFont(string faceName) => File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf");
}
