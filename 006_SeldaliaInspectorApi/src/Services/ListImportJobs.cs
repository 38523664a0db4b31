/*
 * Lists all import jobs with no paging, newest SavedAt first, each reduced to its id, discovery
 * count and error total.
 */
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class ListImportJobs
{
    private readonly Data.InspectorDbContext db;

    public ListImportJobs(Data.InspectorDbContext db)
    {
        this.db = db;
    }

    public async Task<List<ImportJobSummary>> List()
    {
        return await db.ImportJobs
            .OrderByDescending(r => r.SavedAt)
            .Select(r => new ImportJobSummary
            {
                Id = r.Id,
                DiscoveredFiles = r.DiscoveredFiles,
                SavedAt = r.SavedAt,
                TotalErrors = r.TotalErrors,
            })
            .ToListAsync();
    }
}

/// <summary>
/// A flat view of one job for listing. Its error details come from ListImportJobErrors by Id.
/// </summary>
public class ImportJobSummary
{
    public long Id { get; set; }

    public DateTime SavedAt { get; set; }

    public int DiscoveredFiles { get; set; }

    public int TotalErrors { get; set; }
}
