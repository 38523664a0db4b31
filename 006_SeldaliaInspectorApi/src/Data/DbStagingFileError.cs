/*
 * Records a file that failed during staging under a CorrelationId: the error kind, key, root key,
 * depth, path, and path list as JSON. Hash and Size must be assigned when a row is created but may
 * be null, and FileType is optional. StagingFileErrorSpec adds no configuration.
 */
using Seldalia.Utilities.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;

namespace Seldalia.InspectorApi.Data;

[Table("staging_file_error")]
public class DbStagingFileError
{
	public long Id { get; set; }
	public FileErrorType ErrorType { get; set; }

	public required Guid CorrelationId { get; set; }
	public required string Key { get; set; }
	public required string RootKey { get; set; }
	public required int Depth { get; set; }
	public required string Path { get; set; }
	public required string PathListJson { get; set; }
	public required string? Hash { get; set; }
	public required int? Size { get; set; }
	public FileType? FileType { get; set; }
}

public class StagingFileErrorSpec : IEntitySpec<DbStagingFileError>
{
	public void Build(EntityTypeBuilder<DbStagingFileError> entity)
	{
	}
}
