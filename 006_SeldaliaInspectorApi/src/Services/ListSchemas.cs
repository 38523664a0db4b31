/*
 * Counts, per file format, the messages that have at least one schema path stat, by joining
 * messages to their stats.
 */
using Seldalia.InspectorApi.Data;
using Seldalia.WebGenerator;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class ListSchemas
{
    private readonly InspectorDbContext db;
    public ListSchemas(InspectorDbContext db)
    {
        this.db = db;
    }

    public async Task<List<SchemaInfo>> Get()
    {
        // The join yields one row per stat, so Distinct keeps a message with three stats counted
        // once; messages without stats drop out.
        return await db.Messages.Join(
            db.SchemaPathStats,
            x => x.Id,
            y => y.MessageId,
            (x, y) => new { x.FileFormat, x.Id })
                .Distinct()
                .GroupBy(r => r.FileFormat)
                .Select(r => new SchemaInfo() { FileFormat = r.Key, Count = r.Count() })
                .ToListAsync();

    }
}

public class SchemaInfo
{
    public Seldalia.Envoice.EnvoiceFileFormat FileFormat { get; set; }
    public int Count { get; set; }
}
