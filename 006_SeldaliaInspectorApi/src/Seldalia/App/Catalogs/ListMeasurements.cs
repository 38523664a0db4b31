/*
 * Provides the measurement catalog, cached in FusionCache under "ListMeasurements" for 200
 * minutes. List serves from the cache and calls ListFresh only on a miss. ListFresh always reads
 * the database and maps each row to a Measurement.
 */
using Seldalia.Envoice;
using Seldalia.InspectorApi.Data;
using Seldalia.InspectorApi;
using Microsoft.EntityFrameworkCore;
using ZiggyCreatures.Caching.Fusion;

namespace Seldalia.App.Catalogs;

[Service]
public class ListMeasurements(InspectorDbContext db, IFusionCache cache)
{
    public async Task<List<Measurement>> List() {
        return await cache.GetOrSetAsync(
            "ListMeasurements",
            _ => ListFresh(),
            TimeSpan.FromMinutes(200)
        );
    }

    public async Task<Dictionary<string, Measurement>> ListAsDict() {
        var list = await List();
        // Throws ArgumentException if two measurements share a Code.
        return list.ToDictionary(x => x.Code, x => x);
    }

    public async Task<List<Measurement>> ListFresh() {
        // No tracking is needed, because the entities are only read and copied into new objects.
        return (await db.Measurements
            .AsNoTracking()
            .ToListAsync()).Select(r => new Measurement {
            Code = r.Code,
            NameTheirsEn = r.NameTheirsEn,
            NameTheirsRo = r.NameTheirsRo,
            NameOursEn = r.NameOursEn,
            NameOursRo = r.NameOursRo,
            AbbreviationEn = r.AbbreviationEn,
            AbbreviationRo = r.AbbreviationRo
        }).ToList();
    }
}
