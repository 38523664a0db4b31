/*
 * Builds the program's invoice model from a parsed EboInvoice in a single pass. Invoice.FromEbo
 * copies the header fields, computes the totals and a derived exchange rate, and hands parties,
 * tax breakdown, lines, payment means, attachments and delivery to the FromEbo or FromUbl builders
 * of the related types. It passes the shared InvoiceBuilderCtx along to the builders that need it.
 * Notes, the payment terms note and the references all go through
 * StrUtils.NullIfWhitespacePunctuation, and notes it maps to null are dropped.
 */
using Seldalia.Utilities;

namespace Seldalia.Envoice;

public class Invoice
{
    public required string                   DocumentId                { get; set; }
    public          DateOnly                 IssueDate                 { get; set; }
    public          DateOnly?                DueDate                   { get; set; }
    public          DateOnly?                TaxPointDate              { get; set; }
    /// <summary>
    /// Null when the parsed invoice has no period.
    /// </summary>
    public          InvoicePeriod            InvoicePeriod             { get; set; }
    public          EboDocumentType          DocumentType              { get; set; }
    public required string                   DocumentCurrencyCode      { get; set; }
    public          string                   DocumentTaxCurrencyCode   { get; set; }
    public required InvoiceParty             Buyer                     { get; set; }
    public required InvoiceParty             Seller                    { get; set; }
    /// <summary>
    /// FromEbo never assigns this, so it keeps its default unless a caller sets it.
    /// </summary>
    public          ClientPartyType          ClientPartyType           { get; set; }
    public required InvoiceTotals            Totals                    { get; set; }
    public required InvoiceTaxBreakdown      TaxBreakdown              { get; set; }
    /// <summary>
    /// Largest GetUsefulPrecision over the parsed lines' invoiced quantities. The allowance and
    /// charge extension lines are not considered.
    /// </summary>
    public          int                      LinesQuantityDecimals     { get; set; }
    /// <summary>
    /// Works like LinesQuantityDecimals, but over each parsed line's VAT percent.
    /// </summary>
    public          int                      LinesVatDecimals          { get; set; }
    public          string                   PaymentTermsNote          { get; set; }
    public          List<InvoicePaymentMeans> PaymentMeans             { get; set; } = new();
    public          List<InvoiceReference>   PreviousInvoices          { get; set; } = new();
    public          List<string>             Notes                     { get; set; } = new();
    /// <summary>
    /// Each parsed line comes first, followed by its own allowance and charge lines. The
    /// invoice-level allowance and charge lines come last.
    /// </summary>
    public          List<InvoiceLine>        Lines                     { get; set; } = new();
    public required InvoiceMiscReferences    References                { get; set; }
    public          InvoiceDelivery          Delivery                  { get; set; }
    public          List<InvoiceAdditionalDocument> AdditionalDocuments { get; set; } = new();

    /// <summary>
    /// parsedInvoice.Lines must be non-empty, because Max over an empty sequence throws. DocumentId
    /// is trimmed, and ctx is passed on to the party, tax, line and delivery builders.
    /// </summary>
    public static Invoice FromEbo(InvoiceBuilderCtx ctx, EboInvoice parsedInvoice)
    {
        var monetaryTotal   = parsedInvoice.MonetaryTotal;
        var taxBreakdown    = parsedInvoice.TaxBreakdown;

        // Ratio of the local-currency tax to the document-currency tax; for example, 476 / 100
        // gives 4.76. It is null when either total is zero, which also avoids dividing by zero.
        decimal? exchangeRate = (taxBreakdown.LocalCurrencyTaxTotal.Value != 0m && taxBreakdown.TaxTotal.Value != 0m)
                                    ? taxBreakdown.LocalCurrencyTaxTotal.Value / taxBreakdown.TaxTotal.Value
                                    : null;

        // LineTotal nets the line amounts against document-level allowances and charges; for
        // example, 1000 - 50 + 20 = 970. Seller is external only when both the External and
        // SelfBilling flags are present. Buyer is external only when External is present without
        // SelfBilling, so at most one party is ever external.
        return new Invoice
        {
            DocumentId              = parsedInvoice.Id.Trim(),
            DocumentType            = parsedInvoice.DocumentType,
            DocumentCurrencyCode    = parsedInvoice.DocumentCurrencyCode,
            DocumentTaxCurrencyCode = parsedInvoice.TaxCurrencyCode,
            PreviousInvoices        = parsedInvoice.PreviousInvoices.Select(r => new InvoiceReference
            {
                InvoiceId = r.InvoiceId,
                IssueDate = r.IssueDate,
            }).ToList(),
            IssueDate                 = parsedInvoice.IssueDate,
            DueDate                   = parsedInvoice.DueDate,
            TaxPointDate              = parsedInvoice.TaxPointDate,
            InvoicePeriod             = parsedInvoice.InvoicePeriod is null ? null : InvoicePeriod.FromEbo(parsedInvoice.InvoicePeriod),
            Notes                     = parsedInvoice.Notes.Select(r => StrUtils.NullIfWhitespacePunctuation(r)).WhereNotNull().ToList(),
            Totals = new InvoiceTotals
            {
                LineTotal     = monetaryTotal.LineTotalAmount.Value - monetaryTotal.AllowanceTotalAmount.Value + monetaryTotal.ChargeTotalAmount.Value,
                TaxTotal      = taxBreakdown.TaxTotal.Value,
                PrepaidAmount = monetaryTotal.PrepaidAmount.Value,
                PayableAmount = monetaryTotal.PayableAmount.Value,
                DocumentTotal = monetaryTotal.TaxInclusiveAmount.Value,

                DerivedExchangeRate       = exchangeRate,
                LocalCurrencyTaxTotal     = taxBreakdown.LocalCurrencyTaxTotal.Value,
                PayableRoundingAmount     = monetaryTotal.PayableRoundingAmount.Value,
            },

            TaxBreakdown = InvoiceTaxBreakdown.FromEbo(ctx, parsedInvoice.TaxBreakdown),

            Seller = InvoiceParty.FromEbo(
                ctx,
                parsedInvoice.Seller,
                isExternal: ctx.ApiFlags.Contains(EnvoiceApiFlag.External) &&
                                   ctx.ApiFlags.Contains(EnvoiceApiFlag.SelfBilling)
            ),

            Buyer = InvoiceParty.FromEbo(
                ctx,
                parsedInvoice.Buyer,
                isExternal: ctx.ApiFlags.Contains(EnvoiceApiFlag.External) &&
                                   !ctx.ApiFlags.Contains(EnvoiceApiFlag.SelfBilling)
            ),

            LinesVatDecimals =
                parsedInvoice.Lines.Max(r => Fmt.GetUsefulPrecision(r.Product.TaxCategory.Percent)),

            LinesQuantityDecimals =
                parsedInvoice.Lines.Max(r => Fmt.GetUsefulPrecision(r.InvoicedQuantity.Value)),

            Lines = parsedInvoice.Lines
                .SelectMany(x => InvoiceLine.FromUblLine(ctx, x))
                .Concat(InvoiceLine.FromUblGlobalLine(ctx, parsedInvoice))
                .ToList(),

            PaymentTermsNote    = StrUtils.NullIfWhitespacePunctuation(parsedInvoice.PaymentTermsNote),
            PaymentMeans        = parsedInvoice.PaymentMeans.Select(r => InvoicePaymentMeans.FromEbo(r)).ToList(),
            AdditionalDocuments = parsedInvoice.AdditionalDocuments.Select(r => InvoiceAdditionalDocument.FromEbo(r)).ToList(),

            References = new InvoiceMiscReferences
            {
                Accounting   = StrUtils.NullIfWhitespacePunctuation(parsedInvoice.AccountingReference),
                Buyer        = StrUtils.NullIfWhitespacePunctuation(parsedInvoice.BuyerReference),
                Contract     = StrUtils.NullIfWhitespacePunctuation(parsedInvoice.ContractReference),
                Project      = StrUtils.NullIfWhitespacePunctuation(parsedInvoice.ProjectReference),
                OrderBuyer   = StrUtils.NullIfWhitespacePunctuation(parsedInvoice.OrderBuyerReference),
                OrderSeller  = StrUtils.NullIfWhitespacePunctuation(parsedInvoice.OrderSellerReference),
            },

            Delivery = parsedInvoice.Delivery is null ? null : InvoiceDelivery.FromEbo(ctx, parsedInvoice.Delivery),
        };
    }
}
