/*
 * Counts how often each distinct value occurs among the stored schema path rows for one exact
 * path, most frequent value first.
 */
using Seldalia.InspectorApi.Data;
using Seldalia.WebGenerator;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class ListSchemaValuesPerPath
{
    private readonly InspectorDbContext db;

    public ListSchemaValuesPerPath(InspectorDbContext db)
    {
        this.db = db;
    }

    public async Task<List<ValuePerPath>> List(string path)
    {
        // Values a, a, b give [a:2, b:1]; equal counts have no set order, since only Count is
        // sorted.
        return await db.SchemaPathValues.Where(r => r.Path == path)
            .GroupBy(r => r.Value).Select(r => new ValuePerPath() { Value = r.Key, Count = r.Count() })
            .OrderByDescending(r => r.Count)
            .ToListAsync();
    }

}

public class ValuePerPath
{
    public required string Value { get; set; }
    public int Count { get; set; }
}
