/*
 * Adds an ignore entry with the given key, an optional name and a UTC timestamp, then saves.
 * ListClientCandidates leaves out keys found in this set. No check for an existing key is made
 * here.
 */
using System;
using System.Threading.Tasks;

using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class IgnoreClientCandidate
{
    private InspectorDbContext db;

    public IgnoreClientCandidate(InspectorDbContext db)
    {
        this.db = db;
    }

    public async Task Ignore(Payload payload)
    {
        db.IgnoredClientCandidates.Add(
            new DbTrackedClientBlacklistEntry
            {
                Key = payload.Key,
                Name = payload.Name,
                CreatedAt = DateTime.UtcNow,
            });

        await db.SaveChangesAsync();
    }

    public class Payload
    {
        public required string Key { get; set; }
        public string? Name { get; set; }
    }
}
