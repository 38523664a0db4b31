/*
 * Wraps a country code together with whether the shared country table knows it. The code is always
 * kept as given. Name, the table's RomanianShort, is set only on a match.
 */
namespace Seldalia.Envoice;

public class InvoiceCountry
{
	public required string Code    { get; set; }
	public          bool   Matched { get; set; } = false;
	public          string?Name    { get; set; }

	public static InvoiceCountry FromCode(InvoiceBuilderCtx ctx, string code)
	{
		InvoiceCountry country = new() { Code = code, Matched = false };
		if (!ctx.Countries.TryGetValue(code, out Country? knownCountry))
		{
			return country;
		}

		return new InvoiceCountry
		{
			Code = code,
			Matched = true,
			Name = knownCountry.RomanianShort
		};
	}
}
