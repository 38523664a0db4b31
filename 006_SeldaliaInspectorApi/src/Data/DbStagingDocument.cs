/*
 * Defines the abstract base for staged messages in staging_message, with the same fields as
 * DbSpvMessage plus a CorrelationId that groups rows. The spec makes CorrelationId and DocHash
 * unique together, so the same content can appear under several correlation ids but only once
 * under each. DbSpvMessage, by contrast, requires DocHash to be unique on its own.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Seldalia.Envoice;
using Seldalia.Utilities.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Seldalia.InspectorApi.Data;

[Table("staging_message")]
public abstract class DbStagingMessage: IMessageTemplate
{
	public long Id { get; set; }
	public required Guid CorrelationId { get; set; }
	public required string DocHash { get; set; }

	public DateTime CreatedAt { get; set; }

	// --- Message ---
	public MessageType MessageType { get; set; }
	public required EnvoiceFileFormat FileFormat { get; set; }
	public string? UploadId { get; set; }
	public string? DownloadId { get; set; }
	public DateTime? UploadDateTime { get; set; }
	/// <summary>
	/// <b>Generated:</b> Date from the <see cref="UploadDateTime"/>.
	/// </summary>
	public DateOnly? UploadDate { get; set; }
}

public class StagingMessageSpec : IEntitySpec<DbStagingMessage>
{
	public void Build(EntityTypeBuilder<DbStagingMessage> entity)
	{
		entity.HasIndex(x => new { x.CorrelationId, x.DocHash }).IsUnique(true);
	}
}
