/*
 * Refers to a previous invoice by id, with an optional issue date.
 */
namespace Seldalia.Envoice;

public class InvoiceReference
{
    public required string InvoiceId { get; set; }
    public DateOnly?       IssueDate { get; set; }
}
