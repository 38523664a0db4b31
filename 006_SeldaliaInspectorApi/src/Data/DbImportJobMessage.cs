/*
 * Join row linking an import job to a stored spv message through ImportJobId and MessageId.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Seldalia.InspectorApi.Data;

[Table("import_job_message")]
public class DbImportJobMessage
{
	public long Id { get; set; }

	public long ImportJobId { get; set; }
	public DbImportJob? ImportJob { get; set; }

	public long MessageId { get; set; }
	public DbSpvMessage? Message { get; set; }
}
