/*
 * Holds the computed values and text shown for one invoice line.
 */
namespace Seldalia.Envoice;

public class InvoiceLineDisplay
{
    public required decimal Price    { get; set; }
    public required decimal Quantity { get; set; }
    public required decimal Amount   { get; set; }

    public required decimal VatPercent { get; set; }
    public required decimal VatAmount  { get; set; }

    public required string Name        { get; set; }
    public          string Description { get; set; }
    public          string Note        { get; set; }
    /// <summary>
    /// Only InvoiceLine.WithPlatformInfo sets this, and only on extension lines that have no text.
    /// </summary>
    public          string PlatformInfo { get; set; }
}
