/*
 * Writes the final statistics of an import run onto its ImportJob row. It takes the in-memory
 * progress for a correlation id, computes stats from it, and copies the JSON summary, error total,
 * file count, start time and duration into the row.
 */
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
namespace Seldalia.InspectorApi.Services;

[Service]
public class SaveImportProgressStats(InspectorDbContext db, ImporterProgressStore progressStore)
{
  public async Task Save(Guid correlationId)
  {
    var progress = progressStore.GetJob(correlationId);
    Guard.NotNull(progress, nameof(progress));
    // The progress must already hold an ImportJobId, which ties it to a stored job.
    Guard.NotNull(progress.ImportJobId, "progress.ImportJobId");
    var importJob = await db.ImportJobs.Where(r => r.Id == progress.ImportJobId).FirstOrDefaultAsync();
    Guard.NotNull(importJob, nameof(importJob));
    // Stats are computed once, so the JSON and the separate columns describe the same snapshot.
    var stats = progress.CalculateStats();
    importJob.StatsJson = JsonSerializer.Serialize(stats);
    importJob.TotalErrors = stats.ErrorCounts.Total;
    importJob.DiscoveredFiles = stats.DiscoveredFiles;
    importJob.StartedAt = progress.StartedAt;
    importJob.DurationMs = stats.ElapsedMs;
    // The row is loaded with tracking, so these assignments are written by this single save.
    await db.SaveChangesAsync();
  }


}
