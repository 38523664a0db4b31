/*
 * Holds a party's contact name, phone and email addresses.
 */
namespace Seldalia.Envoice;

public class InvoiceContact
{
    public string       Name   { get; set; }
    public string       Phone  { get; set; }
    public List<string> Emails { get; set; } = new();

    /// <summary>
    /// True when Name or Phone has non-whitespace text, or when Emails has any entry; entries are
    /// counted without checking their text.
    /// </summary>
    public bool HasData => !string.IsNullOrWhiteSpace(Name) ||
                           !string.IsNullOrWhiteSpace(Phone) ||
                           Emails.Count > 0;
}
