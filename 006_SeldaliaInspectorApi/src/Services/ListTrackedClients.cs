/*
 * Loads every tracked client and maps each one to a TrackedClient, with no filter or sort, so the
 * order is whatever the database returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class ListTrackedClients
{
    private InspectorDbContext db;

    public ListTrackedClients(InspectorDbContext db)
    {
        this.db = db;
    }

    public async Task<List<TrackedClient>> List()
    {
        // Whole entities are loaded and projected in memory, and CreatedAt is dropped.
        var records = await db.TrackedClients.ToListAsync();
        return records.Select(r => new TrackedClient
        {
            Id = r.Id,
            Name = r.Name,
            PartnerKey = r.PartnerKey,
            FiscalId = r.FiscalId,
        }).ToList();
    }

}

public class TrackedClient
{
    public long Id { get; set; }
    public required string Name { get; set; }
    public required string FiscalId { get; set; }
    public required string PartnerKey { get; set; }
}
