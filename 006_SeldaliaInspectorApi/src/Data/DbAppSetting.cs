/*
 * Stores settings in the app_setting table, keyed by Key; Value may be null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

#nullable enable

namespace Seldalia.InspectorApi.Data;

[Table("app_setting")]
public class DbAppSetting
{
	[Key]
	public required string Key { get; set; }
	public string? Value { get; set; }
}
