/*
 * Holds the country catalog in catalog_country, keyed by an IsoCode of two or three characters,
 * with short and long Romanian names, a group and a sort order.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Seldalia.InspectorApi.Data;

[Table("catalog_country")]
public class DbCountry
{
	[Key]
	[MinLength(2)]
	[MaxLength(3)]
	public required string IsoCode { get; set; }

	public required string RomanianShort { get; set; }
	public required string RomanianLong { get; set; }
	public required string Group { get; set; }
	public int Order { get; set; }
}
