/*
 * Staged signature with DbSpvSignature's fields plus a CorrelationId. This file declares no key or
 * indexes for it, unlike SpvSignatureSpec.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Seldalia.InspectorApi.Data;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Seldalia.Utilities.Database;

namespace Seldalia.InspectorApi.Data;

[Table("staging_signature")]
public class DbStagingSignature: ISignatureTemplate
{
	public required string Hash { get; set; }
	public required Guid CorrelationId { get; set; }
	public required string DocHash { get; set; }
	public bool IsValidEnvelope { get; set; }
	public required string CertThumb { get; set; }
	public required DateTime CreatedAt { get; set; }
}
