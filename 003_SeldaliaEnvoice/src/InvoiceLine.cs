/*
 * Turns parsed invoice lines and allowance/charge entries into flat display lines. FromUblLine
 * returns one item line whose amount excludes its allowances and charges, followed by one
 * extension line for each non-zero allowance or charge, so the group sums back to the parsed
 * LineAmount. FromUblGlobalLine builds extension lines in the same way for invoice-level
 * allowances and charges. Both pass their extension lines through WithPlatformInfo, which adds a
 * fallback label to a line that has no text.
 */
using Seldalia.Utilities;

namespace Seldalia.Envoice;

public class InvoiceLine
{
    public required string             Id            { get; set; }
    /// <summary>
    /// Line, LineExtension or InvoiceExtension: tells an item line apart from lines derived from
    /// its own or the invoice's allowances and charges.
    /// </summary>
    public          InvoiceLineSource  LineSource    { get; set; }
    public required InvoiceLineDisplay Display       { get; set; }
    /// <summary>
    /// The raw parsed quantity, kept even when the display quantity is replaced by 1 or -1.
    /// </summary>
    public required decimal           InvoicedQuantity { get; set; }
    public required InvoiceMeasurement Measurement   { get; set; }
    public          InvoiceProduct    Product        { get; set; }
    public          string            Note           { get; set; }
    public          InvoiceReferenceId ObjectReference { get; set; }
    public          string            OrderLineReference { get; set; }
    public          string            AccountingReference { get; set; }
    public          InvoicePeriod     InvoicePeriod   { get; set; }

    public static List<InvoiceLine> FromUblLine(InvoiceBuilderCtx ctx, EboInvoiceLine parsedLine)
    {
        // Net adjustment on the line, where charges add and allowances subtract; for example, a 10
        // charge and a 5 allowance give 5.
        var charges = parsedLine.AllowanceCharges
            .Where(r => r.IsCharge)
            .Sum(x => x.Amount.Value) - parsedLine.AllowanceCharges
        .Where(r => !r.IsCharge)
        .Sum(x => x.Amount.Value);
        
        // Takes the adjustment back out of LineAmount, so 100 - 5 = 95. The extension lines built
        // below add +10 and -5, bringing the group back to 100.
        var amount = parsedLine.LineAmount.Value - charges;
        
        var quantity = parsedLine.InvoicedQuantity.Value;

        // A zero quantity would leave the amount out of the price, so quantity takes the amount's
        // sign. For example, an amount of -20 gives quantity -1 and price 20.
        if (quantity == 0 && amount != 0)
        {
            quantity = amount < 0 ? -1 : 1;
        }
        
        // Zero only when both quantity and amount are zero.
        var price = quantity == 0 ? 0 : amount / quantity;
        
        // Keeps the product name and then the description, dropping blank ones. At least one must
        // be non-blank, because index 0 becomes the display name. If the name is blank, the
        // description moves into Name.
        var coalesceText = new List<string>
        {
            parsedLine.Product.Name,
            parsedLine.Product.Description,
        }.Where(r => !string.IsNullOrWhiteSpace(r)).ToList();
        
        // VatAmount is the amount times percent / 100 and is not rounded; for example, 95 at 19
        // gives 18.05. Display.Note goes through NullIfWhitespacePunctuation, while the top-level
        // Note keeps the raw text.
        var result = new InvoiceLine
        {
            Id            = parsedLine.Id,
            LineSource    = InvoiceLineSource.Line,
            Measurement   = InvoiceMeasurement.FromCode(ctx, parsedLine.InvoicedQuantity.Code),
            Display       = new InvoiceLineDisplay
            {
                Name        = coalesceText[0],
                Description = coalesceText.Count > 1 ? StrUtils.NullIfWhitespacePunctuation(coalesceText[1]) : null,
                Note = StrUtils.NullIfWhitespacePunctuation(parsedLine.Note),
                Price       = price,
                Amount      = amount,
                VatPercent  = parsedLine.Product.TaxCategory.Percent,
                VatAmount   = amount * (parsedLine.Product.TaxCategory.Percent / 100m),
                Quantity   = quantity,
            },
            Note                = parsedLine.Note,
            ObjectReference     = parsedLine.ObjectReference is { Id: not null } ? InvoiceReferenceId.FromEbo(parsedLine.ObjectReference.Id) : null,
            OrderLineReference  = parsedLine.OrderLineReference,
            AccountingReference = parsedLine.AccountingReference,
            InvoicedQuantity    = parsedLine.InvoicedQuantity.Value,
            InvoicePeriod       = parsedLine.InvoicePeriod is null ? null : InvoicePeriod.FromEbo(parsedLine.InvoicePeriod),
            Product             = InvoiceProduct.FromEbo(ctx, parsedLine.Product),
        };
        
        return [result, ..parsedLine.AllowanceCharges
            .Where(r => r.Amount.Value != 0)
            .Select((r, i) =>
            {
                // Allowances become negative and charges positive. Price equals amount because
                // quantity is fixed at 1, and VAT uses the parent product's percent.
                var amount = r.Amount.Value * (r.IsCharge ? 1 : -1);
                
                return WithPlatformInfo(r, new InvoiceLine
                {
                Id            = $"{parsedLine.Id}.{i + 1}",
                LineSource    = InvoiceLineSource.LineExtension,
                Measurement   = InvoiceMeasurement.FromCode(ctx, EboConstants.Data.LineExtensionQuantityCode),
                Display       = new InvoiceLineDisplay
                {
                    Amount     = amount,
                    Price      = amount,
                    Name       = r.Reason,
                    Quantity   = 1,
                    VatPercent = parsedLine.Product.TaxCategory.Percent,
                    VatAmount   = amount * (parsedLine.Product.TaxCategory.Percent / 100m),
                },
                InvoicedQuantity = 1,
                });
            })];
    }
    
    /// <summary>
    /// Extension lines for invoice-level allowances and charges, numbered inv.1, inv.2 and so on
    /// over the non-zero entries only.
    /// </summary>
    public static List<InvoiceLine> FromUblGlobalLine(InvoiceBuilderCtx ctx, EboInvoice invoice)
    {
        return invoice.AllowanceCharges
            .Where(r => r.Amount.Value != 0)
            .Select((r, i) =>
            {
                var amount = r.Amount.Value * (r.IsCharge ? 1 : -1);
                // A missing tax category is treated as 0% VAT, which gives a VatAmount of 0.
                var vat = r.TaxCategory?.Percent ?? 0m;
                
                return WithPlatformInfo(r, new InvoiceLine
                {
                Id          = $"inv.{i + 1}",
                LineSource  = InvoiceLineSource.InvoiceExtension,
                Measurement = InvoiceMeasurement.FromCode(ctx, EboConstants.Data.LineExtensionQuantityCode),
                Display     = new InvoiceLineDisplay
                {
                    Price      = amount,
                    Amount     = amount,
                    VatPercent = r.TaxCategory?.Percent ?? 0m,
                    VatAmount  = amount * (vat / 100m),
                    Name       = r.Reason,
                    Quantity   = 1,
                },
                InvoicedQuantity = 1,
                });
            }).ToList();
    }
    
    /// <summary>
    /// Sets PlatformInfo only when the line has no text, and returns the same line object changed
    /// in place. Extension lines never set Description or Note, so in practice the check depends on
    /// Name.
    /// </summary>
    private static InvoiceLine WithPlatformInfo(EboAllowanceCharge allowanceCharge, InvoiceLine line)
    {
        if (StrUtils.IsNullOrWhitespace(line.Display.Name) &&                         // These conditions basically
            StrUtils.IsNullOrWhitespace(line.Display.Description) &&                  // check if any of the human-
            StrUtils.IsNullOrWhitespace(line.Display.Note))                           // readable text fields are set.
        {
            // Looks up the reason code in EboConstants.Data.ExtensionReasonCodes. A blank or
            // unknown code gives null.
            string messageText = !StrUtils.IsNullOrWhitespace(allowanceCharge.ReasonCode)
                ? EboConstants.Data.ExtensionReasonCodes.GetValueOrDefault(allowanceCharge.ReasonCode)
                : null;

            if (messageText == null)
            {
                // With no reason text, only a fixed label chosen by IsCharge is used.
                line.Display.PlatformInfo = allowanceCharge.IsCharge
                    ? "Taxă suplimentară"
                    : "Deducere";
            }
            else
            {
                // With a reason text, that same label is followed by a colon and the text.
                line.Display.PlatformInfo = allowanceCharge.IsCharge
                    ? "Taxă suplimentară: " + messageText
                    : "Deducere: " + messageText;
            }
        }
        
        return line;
    }
}
