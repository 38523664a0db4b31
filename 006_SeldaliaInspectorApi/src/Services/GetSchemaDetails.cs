/*
 * Builds the aggregated schema for one file format as a JSON string and returns it from the cache
 * when one is stored. On a cache miss it loads the format's per-message path statistics, counts
 * distinct values per path across the whole SchemaPathValues table, and groups the statistics by
 * message. It then passes both to XmlSchemaAggregator, serializes the result and caches it.
 */
using Seldalia.InspectorApi.Data;
using Seldalia.Envoice;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace Seldalia.InspectorApi.Services;

[Service]
public class GetSchemaDetails(InspectorDbContext db, AggregatedSchemaCache schemaCache)
{
    public async Task<string?> Get(EnvoiceFileFormat fileFormat)
    {
        var cachedSchema = schemaCache.Get(fileFormat);
        if (cachedSchema != null)
        {
            return cachedSchema;
        }
        var schemaStats = await db.Messages
            .Join(db.SchemaPathStats, x => x.Id, y => y.MessageId,
                (x, y) => new { x, y })
            .Where(h => h.x.FileFormat == fileFormat)
            .Select(h => h.y)
            .AsNoTracking()
            .ToListAsync();

        // Returning null here caches nothing, so every later call for this format queries the
        // database again.
        if (schemaStats.Count == 0)
            return null;

        var enumStats = await db.SchemaPathValues
            .GroupBy(r => r.Path)
            .Select(r => new { r.Key, Values = r.Select(x => x.Value).Distinct().Count() })
            .ToListAsync();

        var valueCounts = enumStats.ToDictionary(x => x.Key, x => x.Values);

        var xmlStats = new Dictionary<long, XmlSchemaStats>();
        foreach (var row in schemaStats)
        {
            var messageStats = xmlStats.GetValueOrDefault(row.MessageId);
            if (messageStats == null)
            {
                messageStats = new XmlSchemaStats();
                xmlStats[row.MessageId] = messageStats;
            }
            // If one message has two rows for the same path, the later row overwrites the earlier
            // one.
            messageStats.PathStats[row.Path] = new ElementStats
            {
                Path = row.Path,
                CountRange = new MinMax(row.MinCount, row.MaxCount),
            };
        }

        var aggregated = XmlSchemaAggregator.Aggregate(xmlStats.Values.ToList(), valueCounts);
        var json = JsonSerializer.Serialize(aggregated);
        schemaCache.Set(fileFormat, json);
        return json;
    }
}
