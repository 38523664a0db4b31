/*
 * Holds VATEX codes in catalog_vatex, keyed by a Code of at most 50 characters that is declared as
 * the key twice, with optional Romanian and English names and descriptions.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Data;

[Table("catalog_vatex")]
[PrimaryKey(nameof(Code))]
public class DbVatexCode
{
	[Key]
	[MaxLength(50)]
	public required string Code { get; set; }

	public string? NameRo { get; set; }

	public string? NameEn { get; set; }

	public string? DescriptionRo { get; set; }

	public string? DescriptionEn { get; set; }
}
