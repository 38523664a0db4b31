using Seldalia.Utilities;
using UblSharp.CommonAggregateComponents;

namespace Seldalia.Envoice;

/// <summary>
/// Represents one taxable base on the document. Used to group taxable amounts 
/// with the same tax category (e.g. 19% VAT vs 0% VAT).
/// </summary>
/// <remarks>
/// Multiple VAT subtotals may appear on an e-Factura, depending on the used categories.
/// See https://docs.efactura.mfinante.gov.ro/3.0/posts/structura-XML/
/// </remarks>
public class EboTaxSubtotal
{
    public required EboCurrencyAmount TaxAmount { get; set; }
    public required EboCurrencyAmount TaxableAmount { get; set; }
    public required EboTaxCategory TaxCategory { get; set; }

    /// <summary>
    /// All three parts are required, so a UBL subtotal lacking any of them throws while converting.
    /// </summary>
    public static EboTaxSubtotal FromUbl(TaxSubtotalType ublSubtotal) =>
        new()
        {
            TaxableAmount = EboCurrencyAmount.FromUbl(ublSubtotal.TaxableAmount),
            TaxAmount = EboCurrencyAmount.FromUbl(ublSubtotal.TaxAmount),
            TaxCategory = EboTaxCategory.FromUbl(ublSubtotal.TaxCategory)
        };
}
