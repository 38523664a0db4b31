/*
 * Staged notice message with the same fields as DbSpvDocNotice: embedded upload id, uploader
 * fiscal id and key, and an optional error summary.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Seldalia.InspectorApi.Data;

public class DbStagingNotice: DbStagingMessage
{
	public required string EmbeddedUploadId { get; set; }

	public required string EmbeddedUploaderFiscalId { get; set; }

	public required string UploaderKey { get; set; }

	public string? ErrorSummary { get; set; }
}
