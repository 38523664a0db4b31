/*
 * Pairs an ISO country code with short and long Romanian names.
 */
namespace Seldalia.Envoice;

public class Country
{
    public required string IsoCode { get; set; }
    public required string RomanianShort { get; set; }
    public required string RomanianLong { get; set; }
}
