/*
 * A name and value pair for an extra product property, which InvoiceProduct fills from non-blank
 * source pairs.
 */
namespace Seldalia.Envoice;

public class InvoiceLineProperty {
    public required string Name { get; set; }
    public required string Value { get; set; }
}
