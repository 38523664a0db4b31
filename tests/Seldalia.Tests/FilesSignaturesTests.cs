/*
 * Checks how imported messages expose their files and signatures through the HTTP API.
 * SignedArchive is built once per test class. It adds an archive of deliberately mismatched
 * invoice and reply signatures to the shared import folder and imports everything before any test
 * runs. The tests then look up message ids by upload id in the database. They list, render and
 * extract files, read the per-message signature check, and compare the signature statistics
 * against counts fixed by the import folder plus this archive.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Seldalia.Tests;

/// <summary>
/// The import folder plus 3100000009.zip: a tampered invoice with the signature of its original, an invoice signed
/// by an unknown certificate, a signed reply to 4100000001 and a reply to 4100000008 signed by a third certificate.
/// </summary>
public sealed class SignedArchive : IAsyncLifetime
{
    public InspectorServer Server { get; } = new();
    public string Folder { get; } = TestData.ImportFolder();

    public async Task InitializeAsync()
    {
        // Both self-signed certificates are made from this one 2048-bit key and differ by subject
        // name. The stats test tells them apart by subject, as "Unknown Signer" and "Reply
        // Signer".
        using var rsa = RSA.Create(2048);
        var other = new CertificateRequest("CN=Unknown Signer", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        var replySigner = new CertificateRequest("CN=Reply Signer", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        var unknown = TestData.Invoice("SLD-UNKNOWN");
        // The reply template has 5012345678 replaced with 4100000001, so the reply filed as
        // 4100000009 refers to that upload. The copy on the next line refers to 4100000008
        // instead.
        var reply = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(TestData.Ubl("reply.xml")).Replace("5012345678", "4100000001"));
        var otherReply = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(TestData.Ubl("reply.xml")).Replace("5012345678", "4100000008"));
        // Each xml entry has a matching semnatura_ entry. Entry 4100000007 holds SLD-TAMPERED but
        // its signature covers SLD-ORIGINAL, so the document hash cannot match. Entries 4100000008
        // and 4100000010 are signed with the other two certificates.
        File.WriteAllBytes(Path.Combine(Folder, "3100000009.zip"), TestData.Zip(
            ("4100000007.xml", TestData.Invoice("SLD-TAMPERED")),
            ("semnatura_4100000007.xml", TestData.Sign(TestData.Invoice("SLD-ORIGINAL"), "4100000007.xml")),
            ("4100000008.xml", unknown),
            ("semnatura_4100000008.xml", TestData.Sign(unknown, "4100000008.xml", other)),
            ("4100000009.xml", reply),
            ("semnatura_4100000009.xml", TestData.Sign(reply, "4100000009.xml")),
            ("4100000010.xml", otherReply),
            ("semnatura_4100000010.xml", TestData.Sign(otherReply, "4100000010.xml", replySigner))));
        // The import must finish before any test runs. The tests only read messages that this
        // import stored.
        await ImportJob.Run(Server, Folder);
    }

    /// <summary>
    /// Count returns the first column of the first row, so this yields the message id. It throws if
    /// no message has that upload id.
    /// </summary>
    public long MessageId(string uploadId) => ImportJob.Count(Server, $"SELECT id FROM spv_message WHERE upload_id = '{uploadId}'");

    public async Task<byte[]> Render(JsonNode meta)
    {
        // The readerInfo node is sent as escaped JSON in the query string. The response bytes are
        // the file itself.
        var response = await Server.Http.GetAsync($"api/files/render-generic-file?serializedFileMeta={Uri.EscapeDataString(meta.ToJsonString())}");
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsByteArrayAsync();
    }

    public Task DisposeAsync()
    {
        // Disposing the server stops its process and removes its home directory. The import folder
        // is separate, so it is deleted on the next line.
        Server.Dispose();
        Directory.Delete(Folder, true);
        return Task.CompletedTask;
    }
}

public class FilesSignaturesTests(SignedArchive archive) : IClassFixture<SignedArchive>
{
    private readonly InspectorServer server = archive.Server;

    [Fact]
    public async Task Message_files_are_listed_served_and_extracted()
    {
        // Message 4100000001 comes from 3100000001.zip, so its list holds the archive, the
        // invoice, its signature and the attachment. The list is keyed by file name to make the
        // lookups below easier.
        var list = await server.Get<JsonNode>($"api/files/list-for-message?messageId={archive.MessageId("4100000001")}");
        var files = list["files"]!.AsArray().ToDictionary(f => (string)f!["fileName"]!, f => f!);
        Assert.Equal(["3100000001.zip", "4100000001.xml", "anexa.txt", "semnatura_4100000001.xml"], files.Keys.Order());
        Assert.Equal("text/plain", (string)files["anexa.txt"]["mimeType"]!);

        var attachment = await archive.Render(files["anexa.txt"]["readerInfo"]!);
        Assert.StartsWith("Anexa la factura SLD-2024-0042", Encoding.UTF8.GetString(attachment));
        // The archive renders as the exact bytes on disk. The invoice renders as its template
        // bytes. The signature is compared with a freshly signed copy, so this needs Sign to give
        // the same bytes for the same input.
        Assert.Equal(File.ReadAllBytes(Path.Combine(archive.Folder, "3100000001.zip")), await archive.Render(files["3100000001.zip"]["readerInfo"]!));
        Assert.Equal(TestData.Ubl("invoice.xml"), await archive.Render(files["4100000001.xml"]["readerInfo"]!));
        Assert.Equal(TestData.Sign(TestData.Ubl("invoice.xml"), "4100000001.xml"), await archive.Render(files["semnatura_4100000001.xml"]["readerInfo"]!));

        var meta = Uri.EscapeDataString(files["anexa.txt"]["readerInfo"]!.ToJsonString());
        // extract-generic-file returns a path rather than content. The path must lie under the
        // server's data/Temp folder and hold the same bytes that render returned.
        var path = await server.Http.GetStringAsync($"api/files/extract-generic-file?serializedFileMeta={meta}");
        Assert.StartsWith(Path.Combine(server.Home, "data", "Temp"), path);
        Assert.Equal(attachment, File.ReadAllBytes(path));
    }

    [Fact]
    public async Task Files_inside_a_nested_archive_are_read_from_disk_without_registry_content()
    {
        var id = archive.MessageId("4100000005");
        // changes() returns the number of rows the DELETE removed, so 1 shows that the message's
        // stored content really is gone. The renders below must then come from the files on disk.
        Assert.Equal(1, ImportJob.Count(server, $"DELETE FROM registry_file_content WHERE hash = (SELECT doc_hash FROM spv_message WHERE id = {id}); SELECT changes()"));

        var files = (await server.Get<JsonNode>($"api/files/list-for-message?messageId={id}"))["files"]!.AsArray();
        Assert.Equal(TestData.Invoice("SLD-2024-0043"), await archive.Render(files.Single(f => (string)f!["fileName"]! == "4100000005.xml")!["readerInfo"]!));
        var nested = await archive.Render(files.Single(f => (string)f!["fileName"]! == "3100000003.zip")!["readerInfo"]!);
        // Rendering the nested archive returns a zip with a single entry, 4100000005.xml.
        Assert.Equal("4100000005.xml", new ZipArchive(new MemoryStream(nested)).Entries.Single().FullName);
        Assert.StartsWith("Anexa la factura", Encoding.UTF8.GetString(await archive.Render(files.Single(f => (string)f!["fileName"]! == "anexa.txt")!["readerInfo"]!)));
    }

    [Fact]
    public async Task Without_the_renderer_options_a_pdf_request_fails()
    {
        // Source 2 asks for a PDF. This fixture's server was started without renderer arguments,
        // so the request is expected to end in status 500.
        var meta = Uri.EscapeDataString($$"""{"messageId":{{archive.MessageId("4100000001")}},"source":2}""");
        Assert.Equal(500, (int)(await server.Http.GetAsync($"api/files/render-generic-file?serializedFileMeta={meta}")).StatusCode);
    }

    // SignatureCheckStatus: Valid = 0, Missing = 1, Invalid = 2; SignatureSource: Hash = 0, Path = 1.
    [Theory]
    [InlineData("4100000001", 0, true, true, 0)]
    [InlineData("4100000007", 2, true, false, 1)]
    [InlineData("4100000008", 2, false, true, 0)]
    [InlineData("4100000006", 1, false, false, 0)]
    public async Task Spv_info_checks_the_signature(string uploadId, int status, bool known, bool hashMatch, int source)
    {
        // Each case picks one upload. 4100000001 is correctly signed. 4100000007 is the tampered
        // invoice, invalid with a known certificate but no hash match. 4100000008 is invalid
        // because its certificate is unknown. 4100000006 has no signature at all.
        var info = await server.Get<JsonNode>($"api/documents/get-spv-info?id={archive.MessageId(uploadId)}");
        Assert.Equal(uploadId, (string)info["uploadId"]!);
        var check = info["signatureInfo"]!;
        Assert.Equal(status, (int)check["status"]!);
        var signatures = check["signatures"]!.AsArray();
        // A missing signature (status 1) must list no signature entries. Every other status lists
        // exactly one.
        Assert.Equal(status == 1 ? 0 : 1, signatures.Count);
        if (status != 1)
        {
            var signature = signatures.Single()!;
            // The envelope is expected valid in every signed case. Only certificate knowledge,
            // hash match and source change between the cases.
            Assert.Equal((known, hashMatch, true, source), ((bool)signature["isKnownCertificate"]!, (bool)signature["isDocHashMatch"]!, (bool)signature["isValidEnvelope"]!, (int)signature["source"]!));
        }
    }

    [Fact]
    public async Task Signature_stats_count_signed_documents_and_certificates_per_client()
    {
        var all = await server.Get<JsonNode>("api/documents/get-signature-stats");
        // These totals are counted over the import folder plus this fixture's archive, so any
        // change to either breaks this string. Three certificates are seen, and one of them is
        // known.
        Assert.Equal("""{"totalInvoices":6,"signedInvoices":2,"totalReplies":3,"signedReplies":2,"totalCertificates":3,"knownCertificates":1}""", Pick(all));
        // Certificates are keyed by subject, and each maps to whether it is known, how many
        // invoices it signed and how many replies it signed.
        var certificates = all["certificates"]!.AsArray().ToDictionary(c => (string)c!["certInfo"]!["subjectInfo"]!, c => ((bool)c!["isKnown"]!, (int)c["signedInvoices"]!, (int)c["signedReplies"]!));
        Assert.Equal((true, 1, 1), certificates["Seldalia Test Signer"]);
        Assert.Equal((false, 1, 0), certificates["Unknown Signer"]);
        Assert.Equal((false, 0, 1), certificates["Reply Signer"]);

        var added = await server.Post<JsonNode>("api/clients/add", new { name = "Client Demo", fiscalId = "42075190" });
        var client = await server.Get<JsonNode>($"api/documents/get-signature-stats?clientId={(long)added["createdId"]!}");
        // Filtering by the added client keeps the invoice and certificate counts but drops one
        // reply from the total, so totalReplies falls from 3 to 2.
        Assert.Equal("""{"totalInvoices":6,"signedInvoices":2,"totalReplies":2,"signedReplies":2,"totalCertificates":3,"knownCertificates":1}""", Pick(client));
    }

    /// <summary>
    /// The six counters are serialized in a fixed order, so a single string comparison checks all
    /// of them and a failure shows every value at once.
    /// </summary>
    private static string Pick(JsonNode stats) => JsonSerializer.Serialize(new[] { "totalInvoices", "signedInvoices", "totalReplies", "signedReplies", "totalCertificates", "knownCertificates" }
        .ToDictionary(k => k, k => (int)stats[k]!));
}
