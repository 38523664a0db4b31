/*
 * Links a tracked file to an import job and stores the file hash seen by that job.
 * ImportJobFileSpec adds a non-unique composite index on ImportJobId and FileHash, so hashes
 * within one job can be looked up quickly.
 */
using Seldalia.Utilities.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;

namespace Seldalia.InspectorApi.Data;

[Table("import_job_file")]
public class DbImportJobFile
{
	public long Id { get; set; }
	public required string FileHash { get; set; }

	public long TrackedFileId { get; set; }
	public DbTrackedFile? TrackedFile { get; set; }

	public long ImportJobId { get; set; }
	public DbImportJob? ImportJob { get; set; }
}

public class ImportJobFileSpec : IEntitySpec<DbImportJobFile>
{
	public void Build(EntityTypeBuilder<DbImportJobFile> entity)
	{
		entity.HasIndex(x => new { x.ImportJobId, x.FileHash });
	}
}
