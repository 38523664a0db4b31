/*
 * Keeps minimum and maximum counts for a schema path within one message. The key is the pair of
 * MessageId and Path, so a message has at most one row per path. The database never generates
 * MessageId, so the caller must set it.
 */
using Seldalia.Utilities.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;

namespace Seldalia.InspectorApi.Data;

[Table("schema_path_stats")]
public class DbSchemaPathStats
{
	[DatabaseGenerated(DatabaseGeneratedOption.None)]
	public required long MessageId { get; set; }


	public required string Path { get; set; }
	public int MinCount { get; set; }
	public int MaxCount { get; set; }
}

public class SchemaPathStatsSpec : IEntitySpec<DbSchemaPathStats>
{
	public void Build(EntityTypeBuilder<DbSchemaPathStats> entity)
	{
		entity.HasKey(x => new { x.MessageId, x.Path });
	}
}
