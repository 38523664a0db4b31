/*
 * Declares the abstract base for messages kept in spv_message, with its content hash, file format
 * and upload and download identifiers, together with SpvMessageSpec, which indexes it. DocHash is
 * unique, so the same document content cannot be stored as two messages. MessageType and UploadId
 * get plain, non-unique indexes for lookups.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Seldalia.Envoice;
using Seldalia.Utilities.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Seldalia.InspectorApi.Data;

[Table("spv_message")]
public abstract class DbSpvMessage : IMessageTemplate
{
	public long Id { get; set; }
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

public class SpvMessageSpec : IEntitySpec<DbSpvMessage>
{
	public void Build(EntityTypeBuilder<DbSpvMessage> entity)
	{
		entity.HasIndex(x => x.DocHash).IsUnique(true);
		entity.HasIndex(x => x.MessageType);
		entity.HasIndex(x => x.UploadId);
	}
}
