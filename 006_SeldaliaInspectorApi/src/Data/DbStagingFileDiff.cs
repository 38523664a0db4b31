/*
 * Stores the result of comparing a staged file with a tracked master file under one CorrelationId.
 * Both foreign keys are nullable, so a row can lack either side.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Seldalia.InspectorApi.Data;

[Table("staging_file_diff")]
public class DbStagingFileDiff
{
	public long Id { get; set; }

	public Guid CorrelationId { get; set; }
	public int Depth { get; set; }
	public ComparedFileStatus Status { get; set; }

	public long? StagingFileId { get; set; }
	public DbStagingFile? StagingFile { get; set; }

	public long? MasterFileId { get; set; }
	public DbTrackedFile? MasterFile { get; set; }
}
