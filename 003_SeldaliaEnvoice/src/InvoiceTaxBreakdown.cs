/*
 * Converts the parsed tax totals and subtotals into the model, creating one subtotal per parsed
 * entry in the same order.
 */
using Seldalia.Utilities;

namespace Seldalia.Envoice;

public class InvoiceTaxBreakdown
{
    public decimal                 TaxTotal               { get; set; }
    public decimal                 LocalCurrencyTaxTotal  { get; set; }
    public List<InvoiceTaxSubtotal> TaxSubtotals          { get; set; } = new();

    /// <summary>
    /// The VAT category is always resolved through InvoiceVatCategory.FromCode. The exemption code
    /// is resolved through ctx only when the parsed reason code is non-null, and is otherwise null.
    /// ExemptionText keeps the raw reason.
    /// </summary>
    public static InvoiceTaxBreakdown FromEbo(InvoiceBuilderCtx ctx, EboTaxBreakdown breakdown)
    {
        return new InvoiceTaxBreakdown
        {
            TaxTotal              = breakdown.TaxTotal.Value,
            LocalCurrencyTaxTotal = breakdown.LocalCurrencyTaxTotal.Value,
            TaxSubtotals          = breakdown.Subtotals.Select(r => new InvoiceTaxSubtotal
            {
                TaxableAmount    = r.TaxableAmount.Value,
                Percent          = r.TaxCategory.Percent,
                TaxAmount        = r.TaxAmount.Value,
                VatCategory      = InvoiceVatCategory.FromCode(r.TaxCategory.TaxCategoryId),
                ExemptionFromCode = r.TaxCategory.ExemptionReasonCode is null ? null : InvoiceVatexCode.FromCode(ctx, r.TaxCategory.ExemptionReasonCode),
                ExemptionText    = r.TaxCategory.ExemptionReason,
            }).ToList(),
        };
    }
}
