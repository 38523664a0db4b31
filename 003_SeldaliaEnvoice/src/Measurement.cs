/*
 * Holds a measurement code with optional English and Romanian names in Theirs and Ours variants,
 * plus abbreviations.
 */
namespace Seldalia.Envoice;

public class Measurement
{
    public required string Code { get; set; }
    public string? NameTheirsEn { get; set; }
    public string? NameTheirsRo { get; set; }
    public string? NameOursEn { get; set; }
    public string? NameOursRo { get; set; }
    public string? AbbreviationRo { get; set; }
    public string? AbbreviationEn { get; set; }
}
