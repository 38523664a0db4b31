/*
 * Keeps a lasting record of a tracked file, with depth, path, root key, key, content hash, size
 * and last write time; TrackingGroupFiles holds its DbImportJobFile rows. The spec makes Key
 * unique, so each key maps to one tracked file, and indexes Hash to find files by content.
 */
using Seldalia.Utilities.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;

namespace Seldalia.InspectorApi.Data;

[Table("tracked_file")]
public class DbTrackedFile: IFileBaseTemplate
{
	public long Id { get; set; }
	public required int Depth { get; set; }

	public required string Path { get; set; }
	public required string RootKey { get; set; }
	public required string Key { get; set; }

	public required string Hash { get; set; }
	public required int Size { get; set; }

	public DateTime? LastWrite { get; set; }

	public List<DbImportJobFile>? TrackingGroupFiles { get; set; }
}

public class TrackedFileSpec : IEntitySpec<DbTrackedFile>
{
	public void Build(EntityTypeBuilder<DbTrackedFile> entity)
	{
		// The anonymous member is named FullPath, but the unique index covers the Key column.
		entity.HasIndex(x => new { FullPath = x.Key }).IsUnique(true);
		entity.HasIndex(x => new { x.Hash });
	}
}
