/*
 * These tests drive the inspector API over the archive that ImportedArchive imports. They cover
 * turning candidate parties into tracked clients, checking the name and fiscal id a new client is
 * given, the onboarding steps, and schema statistics; the last test calls XmlAnalyzer directly.
 * xUnit gives the class one fixture instance, so every test here shares one server. Clients added,
 * candidates ignored, onboarding settings and the extra import job started by the onboarding test
 * all stay in it for the other tests.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.Data.Sqlite;
using Seldalia.InspectorApi.Services;

namespace Seldalia.Tests;

public class ClientsOnboardingStatsTests(ImportedArchive archive) : IClassFixture<ImportedArchive>
{
    private readonly InspectorServer server = archive.Server;

    /// <summary>
    /// The response carries a status (see the codes above the theory) and, once created, the new
    /// client's createdId, which the tests use as the clientId filter.
    /// </summary>
    private async Task<JsonNode> Add(string name, string fiscalId) =>
        await server.Post<JsonNode>("api/clients/add", new { name, fiscalId });

    private async Task<List<string>> CandidateKeys() =>
        (await server.Get<JsonArray>("api/clients/list-candidates")).Select(r => (string)r!["key"]!).ToList();

    [Fact]
    public async Task Clients_are_tracked_from_the_candidates_and_narrow_the_lists()
    {
        // The three keys must all be present among the candidates. The personal number is keyed
        // with a "cnp--" prefix and the fiscal ids with none.
        Assert.Subset(new HashSet<string>(await CandidateKeys()), new HashSet<string> { "42075190", "18590664", "cnp--1850315400010" });
        var demo = await Add("Client Demo", "42075190");
        var person = await Add("Ion Popescu", "1850315400010");
        Assert.Equal((0, 0), ((int)demo["status"]!, (int)person["status"]!));
        // "RO42075190" gives status 1 (duplicate key) because the RO prefix is dropped, so it maps
        // to the same key as the client just added with "42075190".
        Assert.Equal(1, (int)(await Add("Other", "RO42075190"))["status"]!);
        (await server.Http.PostAsJsonAsync("api/clients/ignore", new { key = "18590664", name = "EXEMPLU SOFTWARE SRL" })).EnsureSuccessStatusCode();
        // The list is empty once two candidates are tracked and the third is ignored, so tracked
        // and ignored parties both drop out of the candidates.
        Assert.Empty(await CandidateKeys());
        var tracked = (await server.Get<JsonArray>("api/clients/list")).Select(r => (long)r!["id"]!).ToList();
        Assert.Subset(tracked.ToHashSet(), new HashSet<long> { (long)demo["createdId"]!, (long)person["createdId"]! });

        // Filtering by the new client's id leaves only the job 2 invoice, the one addressed to
        // that personal number.
        Assert.Equal(new[] { "SLD_2024%0045" }, await archive.Numbers(new { clientId = (long)person["createdId"]! }));
        Assert.Equal(4, (await archive.Numbers(new { clientId = (long)demo["createdId"]! })).Count);
        var stats = await server.Get<JsonNode>($"api/documents/get-signature-stats?clientId={person["createdId"]}");
        // That client's one invoice is counted in the signature stats, with none of its signatures
        // valid.
        Assert.Equal((1, 0), ((int)stats["totalInvoices"]!, (int)stats["signedInvoices"]!));
    }

    // Created = 0, ErrorDuplicateKey = 1, ErrorInvalidForm = 2
    [Theory]
    [InlineData("Firma", "RO12345674", 0)]
    [InlineData("Persoana", "1800101221144", 0)]
    [InlineData("Firma", "12345678", 2)]
    [InlineData("Persoana", "1800101221145", 2)]
    [InlineData("Lung", "123456789012", 2)]
    [InlineData(" ", "23456783", 2)]
    [InlineData("Firma", "", 2)]
    public async Task Add_accepts_a_valid_fiscal_id_or_cnp_and_a_name(string name, string fiscalId, int status) =>
        Assert.Equal(status, (int)(await Add(name, fiscalId))["status"]!);

    [Fact]
    public async Task Onboarding_steps_through_welcome_terms_ad_and_done()
    {
        // Reads only the destination number from the onboarding status. The steps below assert
        // that number after each action.
        async Task<int> Step() => (int)(await server.Get<JsonNode>("api/onboarding/get-status"))["destination"]!;
        async Task Post(string action) => (await server.Http.PostAsync($"api/onboarding/{action}", null)).EnsureSuccessStatusCode();

        Assert.Equal(0, await Step());
        await Post("set-viewed-welcome");
        Assert.Equal(1, await Step());
        await Post("set-accepted-terms");
        // After the terms are accepted the destination is 4 while the stored install date is
        // recent. The database is then changed directly to move that date back.
        Assert.Equal(4, await Step());
        // Pooling=False closes the file when the block ends. The setting value is a JSON string,
        // hence the inner quotes around the date.
        using (var conn = new SqliteConnection($"Data Source={Path.Combine(server.DataDir, "app.db")};Pooling=False"))
        {
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "UPDATE app_setting SET value = '\"2000-01-01T00:00:00Z\"' WHERE key = 'InstallDate'";
            cmd.ExecuteNonQuery();
        }
        Assert.Equal(3, await Step());

        // The copy of the sample notice gets a different embedded upload id and a new file name,
        // so it imports as a second notice and not as a repeat.
        var dir = Directory.CreateTempSubdirectory("suggested-").FullName;
        File.WriteAllText(Path.Combine(dir, "4100000009.xml"), File.ReadAllText(Path.Combine(TestData.Dir, "ubl", "notice.xml")).Replace("5012345679", "5012345680"));
        var queued = await server.Post<JsonNode>("api/onboarding/set-viewed-suggestions", new { importDirs = new[] { dir }, extensionFilter = new[] { ".xml" } });
        Assert.Equal(0, (int)queued["queueResponse"]!);
        // Polls up to 100 times, 100 ms apart (about 10 s), until the job status is 4. A timeout
        // does not fail here; the count below would then fail.
        for (var i = 0; i < 100 && (int)(await server.Get<JsonNode>($"api/import/get-job-progress?correlationId={queued["correlationId"]}"))["stats"]!["status"]! != 4; i++)
            await Task.Delay(100);
        // Two notices: the archive's one and the one imported through the suggestions step.
        Assert.Equal(2, (await server.Post<JsonNode>("api/documents/list-notices", new { }))["items"]!.AsArray().Count);

        await Post("set-viewed-ad");
        Assert.Equal(4, await Step());
        var ad = await server.Http.GetAsync("api/onboarding/render-ad");
        Assert.Equal("text/html", ad.Content.Headers.ContentType!.MediaType);
        Assert.Contains("<html", await ad.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Schema_stats_show_the_paths_and_values_and_a_redo_gives_the_same_figures()
    {
        // Recomputes the stats, then joins four endpoint answers. Task.WhenAll keeps the array
        // order, so two calls yield comparable text.
        async Task<string> Figures()
        {
            (await server.Http.PostAsync("api/stats/redo-schema-stats", null)).EnsureSuccessStatusCode();
            return string.Join("\n", await Task.WhenAll(new[]
            {
                "list-schemas", "list-values-per-path?path=Invoice.DocumentCurrencyCode",
                "list-values-per-path?path=Invoice.InvoiceLine.Item.Name",
                "list-messages-by-value-path?path=Invoice.ID&value=SLD-2024-0043",
            }.Select(url => server.Http.GetStringAsync($"api/stats/{url}"))));
        }

        var first = await Figures();
        // Running the redo again must give identical text, so recomputation neither adds to nor
        // changes the figures.
        Assert.Equal(first, await Figures());
        Assert.Contains("""{"value":"EUR","count":1}""", first);
        Assert.Contains("""{"value":"Licenta software","count":4}""", first);
        Assert.Contains("""[{"uploadId":"4100000005",""", first);
        var schema = JsonNode.Parse(await server.Http.GetStringAsync("api/stats/get-schema-details?format=1"))!;
        Assert.Equal(4, (int)schema["TotalFiles"]!);
    }

    [Fact]
    public void XmlAnalyzer_counts_each_path_per_parent_and_keeps_allowed_attributes_and_values()
    {
        var stats = XmlAnalyzer.Analyze("""<R><L><I><N>a</N></I><C x="1" currencyID="RON">b</C></L><L><I><N>b</N></I></L><L/></R>"""u8.ToArray()).PathStats;
        Assert.Equal(new Dictionary<string, (int, int)>
        {
            ["R"] = (1, 1), ["R.L"] = (3, 3), ["R.L.I"] = (0, 1), ["R.L.I.N"] = (1, 1), ["R.L.C"] = (0, 1), ["R.L.C.@currencyID"] = (1, 1),
        }, stats.ToDictionary(r => r.Key, r => (r.Value.CountRange!.Min, r.Value.CountRange.Max)));
        Assert.Equal(new[] { "a", "b" }, stats["R.L.I.N"].Values.Order());
    }
}
