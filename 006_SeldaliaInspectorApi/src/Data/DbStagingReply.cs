/*
 * Staged reply message holding its body and the upload id it targets.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Seldalia.InspectorApi.Data;

public class DbStagingReply: DbStagingMessage
{
	public required string ReplyBody { get; set; }
	public required string TargetUploadId { get; set; }
}
