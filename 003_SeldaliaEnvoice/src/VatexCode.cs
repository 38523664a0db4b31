/*
 * Describes a VATEX code: the code, required Romanian and English names, and optional Romanian and
 * English descriptions.
 */
using System.Diagnostics.CodeAnalysis;
namespace Seldalia.Envoice;

[SuppressMessage("PackageVersioning", "LorvovanPackageVersioning", Justification = "NA")]
public class VatexCode
{
    public required string Code { get; set; }
    public required string NameRo { get; set; }
    public required string NameEn { get; set; }
    public string? DescriptionRo { get; set; }
    public string? DescriptionEn { get; set; }
}
