/*
 * Builds an invoice address from an EboAddress, cleaning every text field and resolving the
 * country through the shared context. For Romanian addresses, county text that is a known county
 * key becomes a code-and-name pair. The city gets the same treatment when the county is the
 * capital code and the city is a known subdivision.
 */
using Seldalia.Utilities;

namespace Seldalia.Envoice;

public class InvoiceAddress
{
	public string?                  StreetName            { get; set; }
	public string?                  AdditionalStreetName  { get; set; }
	public string?                  PostalZone            { get; set; }
	public required InvoiceCountry  Country               { get; set; }
	public CodeOrValue? City                  { get; set; }
	public CodeOrValue? CountrySubentity      { get; set; }
	public List<string> ExtraLines            { get; set; } = [];

	public static InvoiceAddress FromEbo(InvoiceBuilderCtx ctx, EboAddress address)
	{
		InvoiceCountry? country = InvoiceCountry.FromCode(ctx, address.CountryCode);
		var countryIsRomanian = country.Code == EboConstants.Romanian.CountryCode;

		var countrySubEntityStr = CleanAddressString(address.CountrySubentity);
		CodeOrValue? countrySubEntityCv = StrUtils.IsNullOrWhitespace(countrySubEntityStr) ? null : new CodeOrValue(Code: null, Value: countrySubEntityStr);
		// The cleaned county text is the lookup key. On a hit it becomes the Code, and the
		// dictionary entry becomes the Value.
		if (countryIsRomanian && countrySubEntityCv != null && EboConstants.Romanian.Counties.TryGetValue(countrySubEntityCv.Value, out var countyName))
			countrySubEntityCv = new CodeOrValue(Code: countrySubEntityCv.Value, Value: countyName);

		// The city is resolved after the county because its lookup needs the county's Code, which
		// is set only when the county matched.
		var cityStr = CleanAddressString(address.CityName);
		CodeOrValue? cityValue = StrUtils.IsNullOrWhitespace(cityStr) ? null : new CodeOrValue(Code: null, Value: cityStr);
		if (countryIsRomanian && cityValue != null && countrySubEntityCv?.Code == EboConstants.Romanian.CapitalCode && EboConstants.Romanian.CapitalSubdivisions.TryGetValue(cityValue.Value, out var capitalName))
			cityValue = new CodeOrValue(Code: cityValue.Value, Value: capitalName);

		// Extra lines that clean to null are dropped, so ExtraLines can be shorter than the source
		// list.
		return new InvoiceAddress
		{
			StreetName = CleanAddressString(address.StreetName),
			City = cityValue,
			Country = country,
			CountrySubentity = countrySubEntityCv,
			PostalZone = CleanAddressString(address.PostalZone),
			AdditionalStreetName = CleanAddressString(address.AdditionalStreetName),
			ExtraLines = address.ExtraLines.Select(r => CleanAddressString(r)).Where(r => r is not null).ToList()
		};
	}

	private static string? CleanAddressString(string? original)
	{
		var result = original.NullIfWhitespacePunctuation();
		if (result is null)
			return null;

		result = StrUtils.NormalizeDuplicateChars(result, (x) => char.IsWhiteSpace(x) || char.IsPunctuation(x)).str;
		// Whitespace is trimmed first and the listed marks second, one pass each. For example, ",
		// x ," becomes " x ", because the space is not in the list.
		result = result.Trim().Trim(',', '.', ';', ':', '=', '!', '@', '#', '-');
		return result;
	}
}
