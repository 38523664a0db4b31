/*
 * Describes a file found during staging under a CorrelationId. Each row holds depth, path, key,
 * root key, content hash, size, detected file type, optional upload and download ids, and the last
 * write time and date. StagingFileSpec configures nothing extra, so only conventions and
 * attributes shape the table.
 */
using Seldalia.Utilities.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;

namespace Seldalia.InspectorApi.Data;

[Table("staging_file")]
public class DbStagingFile: IFileBaseTemplate
{
	/// <summary>
	/// Unique ID used internally for this entry in the database.
	/// </summary>
	public long Id { get; set; }

	public required Guid CorrelationId { get; set; }
	public required int Depth { get; set; }
	public required string Path { get; set; }
	public required string Key { get; set; }
	public required string RootKey { get; set; }

	public required string Hash { get; set; }
	public required int Size { get; set; }

	public FileType FileType { get; set; }

	public string? UploadId { get; set; }

	public string? DownloadId { get; set; }

	public DateTime? LastWriteTime { get; set; }
	public DateOnly? LastWriteDate { get; set; }
}

public class StagingFileSpec : IEntitySpec<DbStagingFile>
{
	public void Build(EntityTypeBuilder<DbStagingFile> entity)
	{
	}
}
