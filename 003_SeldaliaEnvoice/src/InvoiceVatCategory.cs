/*
 * Resolves a VAT category code against EboVatCategory, keeping the code even when no match is
 * found.
 */
using Seldalia.Utilities;

namespace Seldalia.Envoice;

public class InvoiceVatCategory
{
    public required string Code { get; set; }
    public bool   Matched { get; set; }
    public string Name    { get; set; }

    /// <summary>
    /// Code is always preserved. Matched tells whether EboVatCategory.GetByCode found the code.
    /// </summary>
    public static InvoiceVatCategory FromCode(string code)
    {
        var match = EboVatCategory.GetByCode(code);

        // On no match, Name stays null.
        if (match is null)
        {
            return new InvoiceVatCategory
            {
                Code    = code,
                Matched = false,
            };
        }

        return new InvoiceVatCategory
        {
            Code    = code,
            Matched = true,
            Name    = match.DescriptionRo,
        };
    }
}
