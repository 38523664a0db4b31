/*
 * Records one import run in import_job: files discovered, total errors, start and save times,
 * duration in milliseconds, and statistics kept as JSON text.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Seldalia.InspectorApi.Data;

[Table("import_job")]
public class DbImportJob
{
	public long Id { get; set; }
	public string? StatsJson { get; set; }
	public int DiscoveredFiles { get; set; }
	public int TotalErrors { get; set; }
	public DateTime? StartedAt { get; set; }
	public DateTime SavedAt { get; set; }
	public long DurationMs { get; set; }
}
