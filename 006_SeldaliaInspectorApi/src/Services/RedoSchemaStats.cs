/*
 * Rebuilds the stored schema path statistics and values for every message by clearing both tables,
 * reading each message's id and document hash, and analyzing them in chunks of 50 with at most
 * five chunks at once. Each chunk loads its stored content, runs XmlAnalyzer on it and hands the
 * resulting rows to one shared BufferedEntityInserter. The inserter is started before the parallel
 * loop and completed after it.
 */
using Seldalia.InspectorApi.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace Seldalia.InspectorApi.Services
{
  [Service]
  public class RedoSchemaStats
  {
    private InspectorDbContext _db;
    private IDbContextFactory<InspectorDbContext> _dbFactory;
    public RedoSchemaStats(InspectorDbContext db, IDbContextFactory<InspectorDbContext> dbFactory)
    {
      _db = db;
      _dbFactory = dbFactory;
    }

    public async Task Redo()
    {
      // Every stored statistic is deleted before the rebuild, so the tables only hold results from
      // this run.
      await _db.SchemaPathStats.ExecuteDeleteAsync();
      await _db.SchemaPathValues.ExecuteDeleteAsync();
      var idHashes = await _db.Messages.Select(r => new MessageIdHash(r.Id, r.DocHash)).ToListAsync();
      // With no messages the method ends after the deletes, without opening a connection or
      // starting the inserter.
      if (idHashes.Any()) {
        // Example: 120 messages give chunks of 50, 50 and 20, each handled by one ProcessBatch
        // call.
        var chunks = idHashes.Chunk(50).ToList();
        var conn = _db.Database.GetDbConnection();
        using var _ = conn;
        await conn.OpenAsync();
        using var cts = new CancellationTokenSource();
        var store = new BufferedEntityInserter(conn, new BufferedEntityInserter.Settings
        {
          MaxBatchSize = 500,
          BufferSize = 2000,
          MaxWriteDelay = TimeSpan.FromMilliseconds(150),
          MinBatchSize = 200
        }, cts);
        await store.StartAsync();
        // Each worker creates its own context from the factory inside ProcessBatch, since a
        // DbContext must not be used by several threads at once; only the inserter is shared.
        await Parallel.ForEachAsync(chunks, new ParallelOptions { MaxDegreeOfParallelism = 5 }, async (chunk, ct) => {
          await ProcessBatch(store, chunk);
        });
        await store.CompleteAsync();
      }
    }

    private async Task ProcessBatch(BufferedEntityInserter store, MessageIdHash[] idHashes) {
      var hashes = idHashes.Select(r => r.Hash).ToList();
      using var myDb = _dbFactory.CreateDbContext();
      // Rows are keyed by hash, so ToDictionary throws if two content rows share a hash, while
      // several messages with the same hash each get their own rows.
      Dictionary<string, DbRegistryFileContent> contentByHash = (await myDb.RegistryFileContent.Where(r => hashes.Contains(r.Hash)).AsNoTracking().ToListAsync()).ToDictionary(r => r.Hash);
      var entities = new BufferedEntitySet();
      foreach (var idHash in idHashes) {
        // A message whose hash has no stored content produces no rows.
        var record = contentByHash.TryGetValue(idHash.Hash, out var r) ? r : null;
        if (record != null) {
          var data = record.ReadRaw();
          var stats = XmlAnalyzer.Analyze(data);
          foreach (var (path, stat) in stats.PathStats) {
            // A path without a count range is stored with min and max 1.
            entities.PathStats.Add(new DbSchemaPathStats {
              Path = path,
              MessageId = idHash.Id,
              MaxCount = stat.CountRange?.Max ?? 1,
              MinCount = stat.CountRange?.Min ?? 1
            });
            foreach (var value in stat.Values) {
              entities.PathValues.Add(new DbSchemaPathValues {
                Path = path,
                MessageId = idHash.Id,
                Value = value
              });
            }
          }
        }
      }
      await store.AddAsync(entities);
    }

    private record MessageIdHash(long Id, string Hash);
  }
}
