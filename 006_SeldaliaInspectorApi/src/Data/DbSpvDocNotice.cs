/*
 * Stored notice message: the embedded upload id, the uploader's fiscal id and key, and an optional
 * error summary.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Seldalia.InspectorApi.Data;

public class DbSpvDocNotice: DbSpvMessage
{
	public required string EmbeddedUploadId { get; set; }

	public required string EmbeddedUploaderFiscalId { get; set; }

	public required string UploaderKey { get; set; }

	public string? ErrorSummary { get; set; }
}
