/*
 * Supplies the lookup tables used to build an invoice, plus API flags for each request. The
 * factory hands the same three dictionary instances to every context it builds. A change made
 * through one context is therefore seen by all of them, and only the flag list differs between
 * Build calls.
 */
namespace Seldalia.Envoice;

public class InvoiceBuilderCtx
{
	public required Dictionary<string, Measurement>         Measurements    { get; init; }
	public required Dictionary<string, VatexCode>           VatexCodes      { get; init; }
	public required Dictionary<string, Country>             Countries       { get; init; }
	public required List<EnvoiceApiFlag>                    ApiFlags        { get; init; }
}

public class InvoiceBuilderCtxFactory(Dictionary<string, Measurement> measurements, Dictionary<string, VatexCode> vatexCodes, Dictionary<string, Country> countries)
{
	private readonly Dictionary<string, Measurement>    _measurements = measurements;
	private readonly Dictionary<string, VatexCode>      _vatexCodes = vatexCodes;
	private readonly Dictionary<string, Country>        _countries = countries;

	public InvoiceBuilderCtx Build(List<EnvoiceApiFlag> apiFlags)
	{
		return new InvoiceBuilderCtx
		{
			Countries = _countries,
			Measurements = _measurements,
			VatexCodes = _vatexCodes,
			ApiFlags = apiFlags
		};
	}
}
