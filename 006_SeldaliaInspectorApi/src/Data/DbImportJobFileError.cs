/*
 * Records a file that failed during an import job: the error kind, key, depth, path, and path list
 * as JSON. Hash and Size must be assigned but may be null, and FileType is optional.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Seldalia.InspectorApi.Data;

[Table("import_job_file_error")]
public class DbImportJobFileError
{
	public long Id { get; set; }
	public long ImportJobId { get; set; }

	public FileErrorType ErrorType { get; set; }

	public required string Key { get; set; }
	public required int Depth { get; set; }
	public required string Path { get; set; }
	public required string PathListJson { get; set; }
	public required string? Hash { get; set; }
	public required int? Size { get; set; }
	public FileType? FileType { get; set; }
}
