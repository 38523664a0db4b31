/*
 * Resolves an exemption code through the ctx.VatexCodes dictionary into a name and description.
 */
using Seldalia.Utilities;

namespace Seldalia.Envoice;

public class InvoiceVatexCode
{
    public required string Code { get; set; }
    public bool   Matched     { get; set; }
    public string Name        { get; set; }
    public string Description { get; set; }

    public static InvoiceVatexCode FromCode(InvoiceBuilderCtx ctx, string code)
    {
        // On no match, Code is kept with Matched false, and Name and Description stay null.
        if (!ctx.VatexCodes.TryGetValue(code, out var match))
        {
            return new InvoiceVatexCode
            {
                Code    = code,
                Matched = false,
            };
        }
        
        // Both fields prefer the Romanian text and fall back to the English text. Description
        // becomes null when both are blank, but Name requires at least one, because First throws
        // on an empty sequence.
        return new InvoiceVatexCode
        {
            Code        = code,
            Matched     = true,
            Description = new List<string>
            {
                match.DescriptionRo,
                match.DescriptionEn,
            }.Where(r => !StrUtils.IsNullOrWhitespace(r)).FirstOrDefault(),
            Name        = new List<string>
            {
                match.NameRo,
                match.NameEn,
            }.Where(r => !StrUtils.IsNullOrWhitespace(r)).First(),
        };
    }
}
