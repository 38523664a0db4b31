/*
 * Stores values found at a schema path for a message. Unlike the stats table, each row has its own
 * Id, so nothing here stops one message and path from having many rows; the caller sets MessageId.
 */
using Seldalia.Utilities.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;

namespace Seldalia.InspectorApi.Data;

[Table("schema_path_values")]
public class DbSchemaPathValues
{
	public long Id { get; set; }

	[DatabaseGenerated(DatabaseGeneratedOption.None)]
	public required long MessageId { get; set; }


	public required string Path { get; set; }
	public string? Value { get; set; }
}
