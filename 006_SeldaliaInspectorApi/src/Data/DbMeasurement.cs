/*
 * Holds the measurement unit catalog in catalog_measurement, keyed by a code of at most ten
 * characters. Each unit has a sort order and optional English and Romanian names in two sets,
 * Theirs and Ours, plus abbreviations.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

#nullable enable

namespace Seldalia.InspectorApi.Data;

[Table("catalog_measurement")]
public class DbMeasurement
{
	[Key]
	[Required]
	[MaxLength(10)]
	public required string Code { get; set; }

	public int Order { get; set; }

	public string? NameTheirsEn { get; set; }
	public string? NameTheirsRo { get; set; }

	public string? NameOursEn { get; set; }
	public string? NameOursRo { get; set; }

	public string? AbbreviationRo { get; set; }
	public string? AbbreviationEn { get; set; }
}
