/*
 * Holds the invoice's optional reference strings, each passed through NullIfWhitespacePunctuation
 * by Invoice.FromEbo.
 */
namespace Seldalia.Envoice;

public class InvoiceMiscReferences
{
    public string Buyer { get; set; }
    public string Project { get; set; }
    public string Contract { get; set; }
    public string OrderBuyer { get; set; }
    public string OrderSeller { get; set; }
    public string Accounting { get; set; }
}
