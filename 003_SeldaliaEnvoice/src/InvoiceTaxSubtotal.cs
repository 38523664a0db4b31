/*
 * One VAT rate's taxable base, tax and category, with optional exemption details.
 */
namespace Seldalia.Envoice;

public class InvoiceTaxSubtotal
{
    public required decimal TaxableAmount    { get; set; }
    public required decimal TaxAmount        { get; set; }
    public required InvoiceVatCategory VatCategory      { get; set; }
    public required decimal Percent          { get; set; }
    /// <summary>
    /// Null when the parsed tax category has no exemption reason code.
    /// </summary>
    public          InvoiceVatexCode   ExemptionFromCode { get; set; }
    public          string           ExemptionText    { get; set; }
}
