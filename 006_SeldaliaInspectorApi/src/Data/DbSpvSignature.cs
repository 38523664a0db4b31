/*
 * Stores a signature found on a message in spv_signature, keyed by its own Hash and linked to a
 * document by DocHash and to a certificate by CertThumb. The spec adds composite indexes for
 * finding a document's signatures per certificate and a certificate's signatures by envelope
 * validity.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Seldalia.InspectorApi.Data;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Seldalia.Utilities.Database;

namespace Seldalia.InspectorApi.Data;

[Table("spv_signature")]
public class DbSpvSignature: ISignatureTemplate
{
	public required string Hash { get; set; }
	public required string DocHash { get; set; }
	public bool IsValidEnvelope { get; set; }
	public required string CertThumb { get; set; }
	public required DateTime CreatedAt { get; set; }
}

public class SpvSignatureSpec : IEntitySpec<DbSpvSignature>
{
	public void Build(EntityTypeBuilder<DbSpvSignature> entity)
	{
		entity.HasKey(x => new { x.Hash });
		entity.HasIndex(x => new { x.Hash });
		entity.HasIndex(x => new { x.DocHash, x.CertThumb });
		entity.HasIndex(x => new { x.CertThumb, x.IsValidEnvelope });
	}
}
