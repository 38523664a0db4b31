/*
 * Serves the country catalog as plain Country objects read from the database without change
 * tracking. The list is cached under one key for 200 minutes and can also be had keyed by ISO
 * code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Seldalia.Envoice;
using Seldalia.InspectorApi;
using Seldalia.InspectorApi.Data;
using Microsoft.EntityFrameworkCore;
using ZiggyCreatures.Caching.Fusion;

namespace Seldalia.App.Catalogs;

[Service]
public class ListCountries(InspectorDbContext db, IFusionCache cache)
{
    public async Task<List<Country>> List()
    {
        return await cache.GetOrSetAsync("ListCountries", _ => ListFresh(), TimeSpan.FromMinutes(200));
    }

    public async Task<Dictionary<string, Country>> ListAsDict()
    {
        var models = await List();
        // ToDictionary throws if two countries share an IsoCode or one IsoCode is null.
        return models.ToDictionary(x => x.IsoCode, x => x);

    }

    public async Task<List<Country>> ListFresh()
    {
        var res = await db.Countries.AsNoTracking().ToListAsync();
        return res.Select(r => new Country
        {
            IsoCode = r.IsoCode,
            RomanianLong = r.RomanianLong,
            RomanianShort = r.RomanianShort
        }).ToList();
    }
}
