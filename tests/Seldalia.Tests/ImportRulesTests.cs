/*
 * Tests server logic in process, without starting the server. It checks how upload and download
 * ids are taken from file names. It also drives BufferedEntityInserter against a freshly migrated
 * SQLite file. Each inserter test builds a database, starts an inserter with chosen batching
 * settings, feeds it staged-file sets and then counts table rows through the same connection. One
 * test checks delayed batching and the skipping of repeated registry rows. The other checks that a
 * failed write cancels the shared token and makes later calls throw.
 */
using Seldalia.InspectorApi;
using Seldalia.InspectorApi.Data;
using Seldalia.InspectorApi.Services;
using Seldalia.Envoice;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.Tests;

public class ImportRulesTests
{
    /// <summary>
    /// Both 4 and 5 numbers give both ids, while a 3 number gives only a download id. An
    /// eleven-digit run can still yield an upload id, as x71234567890 gives 7123456789, but
    /// 21234567890 gives neither id.
    /// </summary>
    [Theory]
    [InlineData("semnatura_4123456789.xml", "4123456789", "4123456789")]
    [InlineData("3123456789.zip", null, "3123456789")]
    [InlineData("5123456789.xml", "5123456789", "5123456789")]
    [InlineData("x71234567890.xml", "7123456789", null)]
    [InlineData("21234567890.xml", null, null)]
    public void Upload_and_download_ids_come_from_ten_digit_runs(string name, string? uploadId, string? downloadId)
    {
        Assert.Equal(uploadId, FileHelpers.ExtractUploadId(name));
        Assert.Equal(downloadId, FileHelpers.ExtractDownloadId(name));
    }

    private static async Task<SqliteConnection> MigratedDatabase()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("inserter-").FullName, "app.db");
        var conn = new SqliteConnection($"Data Source={path};Pooling=False");
        // The context only runs the migrations and is disposed straight away. The connection is
        // then opened for the inserter and for the raw counts.
        await using (var db = new InspectorDbContext(new DbContextOptionsBuilder<InspectorDbContext>().UseSqlite(conn).Options))
            await db.Database.MigrateAsync();
        await conn.OpenAsync();
        return conn;
    }

    private static async Task<BufferedEntityInserter> StartInserter(SqliteConnection conn, CancellationTokenSource cts, int maxBatchSize, int delayMs, int minBatchSize)
    {
        // The token source is handed to the inserter, and the failure test expects the inserter to
        // cancel it when a write fails.
        var inserter = new BufferedEntityInserter(conn, new BufferedEntityInserter.Settings
        {
            MaxBatchSize = maxBatchSize, BufferSize = 10, MaxWriteDelay = TimeSpan.FromMilliseconds(delayMs), MinBatchSize = minBatchSize
        }, cts);
        await inserter.StartAsync();
        return inserter;
    }

    private static long Count(SqliteConnection conn, string table)
    {
        using var cmd = conn.CreateCommand();
        cmd.CommandText = $"SELECT count(*) FROM {table}";
        return (long)cmd.ExecuteScalar()!;
    }

    /// <summary>
    /// Every set uses the same party Hash "party" but carries the given content hash. Repeated
    /// party rows therefore test deduplication, and content rows dedupe per hash.
    /// </summary>
    private static BufferedEntitySet StagedFile(string path, string hash) => new()
    {
        StagingFile = new DbStagingFile
        {
            CorrelationId = Guid.NewGuid(), Depth = 0, Path = path, Key = path.PathToKey(), RootKey = path.PathToKey(),
            Hash = hash, Size = 1, FileType = FileType.UblInvoiceXml, LastWriteTime = DateTime.UtcNow
        },
        FileContent = new DbRegistryFileContent { Hash = hash, Content = [1], RawLength = 1, StoreLength = 1, StorageFormat = StorageFormat.Raw },
        RegistryParties =
        [
            new DbRegistryPartyVariant
            {
                Hash = "party", Key = "18590664", KeyType = PartyKeyType.FiscalId, FiscalId = "18590664",
                TradeRegistryId = null, MiscCompanyId = null, LegalName = "Seller", LegalForm = null, CountryCode = "RO"
            }
        ]
    };

    [Fact]
    public async Task Inserter_writes_batches_after_the_delay_and_skips_repeated_registry_rows()
    {
        await using var conn = await MigratedDatabase();
        using var cts = new CancellationTokenSource();
        // MinBatchSize is 100 while a single item is added. The row still appears after one
        // second, so the 50 ms write delay flushes a batch below the minimum.
        var inserter = await StartInserter(conn, cts, maxBatchSize: 3, delayMs: 50, minBatchSize: 100);

        await inserter.AddAsync(StagedFile("a.xml", "h1"));
        await Task.Delay(1000);
        Assert.Equal(1, Count(conn, "staging_file"));

        for (var i = 0; i < 7; i++)
            await inserter.AddAsync(StagedFile($"b{i}.xml", "h2"));
        // CompleteAsync flushes what is still buffered. The count afterwards shows all 7 later
        // items written, for 8 staging rows.
        await inserter.CompleteAsync();

        Assert.Equal(8, Count(conn, "staging_file"));
        // The two content rows are h1 and h2, and the identical party variant is stored only once.
        Assert.Equal(2, Count(conn, "registry_file_content"));
        Assert.Equal(1, Count(conn, "registry_party_variant"));
        // The first query for a thumbprint answers true, and the later query that differs only in
        // letter case answers false.
        Assert.True(inserter.NeedsCert("THUMB"));
        Assert.False(inserter.NeedsCert("thumb"));
    }

    [Fact]
    public async Task Inserter_failure_cancels_the_import_and_fails_later_calls()
    {
        await using var conn = await MigratedDatabase();
        using var cts = new CancellationTokenSource();
        var inserter = await StartInserter(conn, cts, maxBatchSize: 10, delayMs: 10, minBatchSize: 1);

        var broken = StagedFile("a.xml", "h1");
        // A null Path makes the database write fail. Nothing is ever written, as the final count
        // of 0 shows.
        broken.StagingFile!.Path = null!;
        await inserter.AddAsync(broken);
        await Task.Delay(1000);

        Assert.True(cts.IsCancellationRequested);
        // Once a write has failed, both adding and completing throw DatabaseWriteFailedException
        // instead of queueing more work.
        await Assert.ThrowsAsync<DatabaseWriteFailedException>(() => inserter.AddAsync(StagedFile("b.xml", "h2")));
        await Assert.ThrowsAsync<DatabaseWriteFailedException>(() => inserter.CompleteAsync());
        Assert.Equal(0, Count(conn, "staging_file"));
    }
}
