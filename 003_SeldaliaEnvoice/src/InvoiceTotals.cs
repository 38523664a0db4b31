/*
 * Holds the invoice-level monetary totals that Invoice.FromEbo derives from the parsed totals.
 */
namespace Seldalia.Envoice;

public class InvoiceTotals
{
    public decimal LineTotal                    { get; set; }
    public decimal TaxTotal                     { get; set; }
    public decimal DocumentTotal                { get; set; }
    public decimal PrepaidAmount                { get; set; }
    public decimal PayableRoundingAmount        { get; set; }
    public decimal PayableAmount                { get; set; }
    
    public decimal  LocalCurrencyTaxTotal       { get; set; }
    /// <summary>
    /// Local tax total divided by tax total, or null when either one is zero.
    /// </summary>
    public decimal? DerivedExchangeRate         { get; set; }
}
