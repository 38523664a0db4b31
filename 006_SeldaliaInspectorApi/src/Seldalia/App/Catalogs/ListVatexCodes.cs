/*
 * Provides the VATEX code catalog, cached in FusionCache under "VatexCode" for 200 minutes. List
 * returns the cached copy, and ListFresh reads the table directly and maps each row to a
 * VatexCode. ListAsDict keys the list by Code.
 */
using Seldalia.Envoice;
using Seldalia.InspectorApi;
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;
using ZiggyCreatures.Caching.Fusion;

namespace Seldalia.App.Catalogs;

[Service]
public class ListVatexCodes(InspectorDbContext db, IFusionCache cache)
{
    public async Task<List<VatexCode>> List() {
        return await cache.GetOrSetAsync(
            "VatexCode",
            _ => ListFresh(),
            TimeSpan.FromMinutes(200)
        );
    }

    public async Task<Dictionary<string, VatexCode>> ListAsDict() {
        var list = await List();
        // Throws ArgumentException if two entries share a Code.
        return list.ToDictionary(x => x.Code, x => x);
    }

    public async Task<List<VatexCode>> ListFresh() {
        // NameEn and NameRo pass through ThrowIfNull, while the descriptions are copied as they
        // are and may be null.
        return (await db.VatexCodes
            .AsNoTracking()
            .ToListAsync()).Select(r => new VatexCode {
            Code = r.Code,
            NameEn = r.NameEn!.ThrowIfNull(),
            NameRo = r.NameRo!.ThrowIfNull(),
            DescriptionRo = r.DescriptionRo,
            DescriptionEn = r.DescriptionEn
        }).ToList();
    }
}
