/*
 * Stored reply message, holding its body and the upload id it targets.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Seldalia.Envoice;

namespace Seldalia.InspectorApi.Data;

public class DbSpvDocReply: DbSpvMessage
{
	public required string ReplyBody { get; set; }
	public required string TargetUploadId { get; set; }
}
