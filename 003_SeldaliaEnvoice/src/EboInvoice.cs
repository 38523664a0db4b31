using Seldalia.Utilities;
using UblSharp;
using UblSharp.CommonAggregateComponents;
using UblSharp.UnqualifiedDataTypes;

namespace Seldalia.Envoice;

/// <summary>
/// The invoice is the main object that represents an invoice or a credit note.
/// The EBO object simplifies some of the UBL enumerations to make them more human-readable.
/// <para/>
/// It also simplifies the object structures to make for less redundancy like mandatory fields are transformed to non-nullable.
/// <para/>
/// it aims to preserve the exact semantic structure of UBL (ordering of core properties, etc..) in order to allow us to
/// convert it back to XML.
/// </summary>
public class EboInvoice
{
    /// <summary>
    /// A unique identifier for this document, assigned by the sender.
    /// </summary>
    public required string Id { get; init; }

    /// <summary>
    /// Metadata that stores the format with which this document was received.
    /// Can be used to regenerate the UblDocument minus some potential differences in
    /// Nullable / empty properties.
    /// </summary>
    public required EnvoiceMessageFormat SourceFormat { get; set; }

    /// <summary>
    /// The date when invoice was issued.
    /// </summary>
    public required DateOnly IssueDate { get; init; }

    /// <summary>
    /// The list of preceding invoices that need to be fixed though this document.
    /// </summary>
    public List<EboInvoiceReference> PreviousInvoices { get; set; } = new();

    /// <summary>
    /// This is a code that describes what type of document this is.
    /// </summary>
    public required EboDocumentType DocumentType { get; init; }

    /// <summary>
    /// Additional notes that may need to be recorded
    /// </summary>
    public List<string> Notes { get; set; } = new();

    /// <summary>
    /// The currency used for most of the amounts in the document.
    /// </summary>
    public required string DocumentCurrencyCode { get; init; }

    /// <summary>
    /// The currency type used for computing taxes - this should be the same as document currency code.
    /// </summary>
    public string TaxCurrencyCode { get; init; }

    /// <summary>
    /// The date when the tax becomes due.
    /// </summary>
    public DateOnly? TaxPointDate { get; set; }

    /// <summary>
    /// The date when invoice must be paid.
    /// </summary>
    public DateOnly? DueDate { get; init; }

    /// <summary>
    /// A generic text value that can be used as a reference for the buyer.
    /// This should normally be included in the invoice for reporting.
    /// </summary>
    public string BuyerReference { get; set; }

    /// <summary>
    /// A unique identifier from the buyer side that identifies a specific project that this invoice is related to.
    /// This has the advantage of letting two parties decide on a new ID to represent something that fits more naturally in their
    /// procurement mechanism.
    /// </summary>
    public string ProjectReference { get; set; }

    /// <summary>
    /// A unique identifier of the contract that this invoice is related in the context of.
    /// </summary>
    public string ContractReference { get; set; }

    /// <summary>
    /// An ID for the order from the buyer for which this is an invoice for. This could be a purchase order number or something custom.
    /// </summary>
    public string OrderBuyerReference { get; set; }

    /// <summary>
    /// An ID for the order from the seller for which this is an invoice for. This is the sales order number.
    /// </summary>
    public string OrderSellerReference { get; set; }

    /// <summary>
    /// A reference that is used by the buyer to allocate the amounts to accounts (cost part).
    /// </summary>
    public string AccountingReference { get; set; }

    /// <summary>
    /// A note that lays out payment terms. Not meant to be strictly semantic.
    /// </summary>
    public string PaymentTermsNote { get; set; }

    /// <summary>
    /// A period of time to which this invoice applies.
    /// </summary>
    public EboInvoicePeriod InvoicePeriod { get; set; }

    /// <summary>
    /// Details about the seller.
    /// </summary>
    public required EboParty Seller { get; init; }

    /// <summary>
    /// Details about the buyer. This where the money will come from.
    /// </summary>
    public required EboParty Buyer { get; init; }

    /// <summary>
    /// Various metadata about how the seller can receive their money.
    /// </summary>
    public List<EboPaymentMeans> PaymentMeans { get; set; } = new();

    /// <summary>
    /// the monetary total
    /// </summary>
    public required EboMonetaryTotal MonetaryTotal { get; set; }

    /// <summary>
    /// Breakdown of taxes applied across all lines.
    /// </summary>
    public required EboTaxBreakdown TaxBreakdown { get; set; }

    /// <summary>
    /// Additional documents referenced by this document, with their attachments.
    /// </summary>
    public List<EboDocumentReferenceWithAttachment> AdditionalDocuments { get; set; } = new();

    /// <summary>
    /// Extra charges and rebates applied at the general level.
    /// </summary>
    public List<EboAllowanceCharge> AllowanceCharges { get; init; } = new();

    /// <summary>
    /// Details about delivery - which why, when, and by whom.
    /// </summary>
    public EboDelivery Delivery { get; set; }

    /// <summary>
    /// Lines of all items being invoices.
    /// </summary>
    public List<EboInvoiceLine> Lines { get; init; } = new();

    /// <summary>
    /// Maps a UBL invoice into the internal model and collects its embedded attachments separately.
    /// ID, IssueDate, InvoiceTypeCode, DocumentCurrencyCode, both parties and InvoiceLine are
    /// dereferenced without null checks, so a document without them throws. Text
    /// values are trimmed, notes that are empty or whitespace are dropped, and for repeated UBL
    /// elements such as project, contract, payment terms, period and delivery only the first one is
    /// kept.
    /// </summary>
    public static EboInvoiceWithFiles FromUbl(
        InvoiceType ublInvoice)
    {
        // One bucket is shared by every additional document reference. Each attachment found while
        // mapping is stored here under its key and later returned as EmbeddedFiles. References
        // that resolve to the same key end up as a single entry, and only the last one stored
        // remains.
        var fileBucket = new Dictionary<string, EboEmbeddedFile>();
        // The currency is trimmed once and passed to the totals and tax mappings, so every amount
        // they create carries exactly the same code as DocumentCurrencyCode.
        var currencyCode = ublInvoice.DocumentCurrencyCode.Value.Trim();

        // The invoice and the attachment list are built in a single initializer.
        // AdditionalDocuments is evaluated before EmbeddedFiles reads the bucket, so the bucket is
        // already filled when its values are copied.
        return new EboInvoiceWithFiles()
        {
            Invoice = new EboInvoice
            {
                Id = ublInvoice.ID.Value.Trim(),
                SourceFormat = EnvoiceMessageFormat.UblInvoice,
                IssueDate = ublInvoice.IssueDate.Value.Date.ToDateOnly(),
                PreviousInvoices = EboInvoiceReference.FromUblList(ublInvoice.BillingReference),
                DocumentType = EboConstants.Enums.GetDocumentType(ublInvoice.InvoiceTypeCode.Value),
                DocumentCurrencyCode = currencyCode,
                TaxCurrencyCode = ublInvoice.TaxCurrencyCode?.Value?.Trim(),
                TaxPointDate = ublInvoice.TaxPointDate?.Value.NullIfDefault().ToDateOnly(),
                DueDate = ublInvoice.DueDate?.Value.NullIfDefault().ToDateOnly(),
                BuyerReference = ublInvoice.BuyerReference?.Value?.Trim(),
                ProjectReference = ublInvoice.ProjectReference?.FirstOrDefault()?.ID?.Value?.Trim(),
                ContractReference = ublInvoice.ContractDocumentReference?.FirstOrDefault()?.ID?.Value?.Trim(),
                OrderBuyerReference = ublInvoice.OrderReference?.ID.Value?.Trim(),
                AccountingReference = ublInvoice.AccountingCost?.Value?.Trim(),
                OrderSellerReference = ublInvoice.OrderReference?.SalesOrderID?.Value?.Trim(),
                PaymentTermsNote = ublInvoice.PaymentTerms?.FirstOrDefault()?.Note?.FirstOrDefault()?.Value?.Trim(),
                Notes = ublInvoice.Note?
                    .Where(r => !r.Value.IsNullOrWhitespace())
                    .Select(x => x.Value.Trim())
                    .ToList() ?? new List<string>(),
                InvoicePeriod = ublInvoice.InvoicePeriod?.Select(x => EboInvoicePeriod.FromUbl(x)).FirstOrDefault(),

                AdditionalDocuments = ublInvoice.AdditionalDocumentReference?
                    .Select((r, i) => EboDocumentReferenceWithAttachment.FromUbl(r, i, fileBucket))
                    .ToList() ?? new List<EboDocumentReferenceWithAttachment>(),

                Seller = EboParty.FromUbl(ublInvoice.AccountingSupplierParty.Party),

                Buyer = EboParty.FromUbl(ublInvoice.AccountingCustomerParty.Party),

                PaymentMeans = ublInvoice.PaymentMeans?
                    .Select(r => EboPaymentMeans.FromUbl(r))
                    .ToList() ?? new List<EboPaymentMeans>(),

                MonetaryTotal = EboMonetaryTotal.FromUbl(
                    ublInvoice.LegalMonetaryTotal,
                    currencyCode
                ),

                TaxBreakdown = EboTaxBreakdown.FromUbl(
                    ublInvoice.TaxTotal,
                    currencyCode
                ),

                AllowanceCharges = ublInvoice.AllowanceCharge?
                    .Select(x => EboAllowanceCharge.FromUbl(x))
                    .ToList() ?? new List<EboAllowanceCharge>(),

                Lines = ublInvoice.InvoiceLine
                    .Select(r => EboInvoiceLine.FromUbl(r))
                    .ToList(),

                Delivery = ublInvoice.Delivery?
                    .Select(r => EboDelivery.FromUbl(r))
                    .FirstOrDefault()
            },
            EmbeddedFiles = fileBucket.Values.ToList()
        };
    }

    /// <summary>
    /// Maps a UBL credit note into the same internal model as an invoice. SourceFormat records the
    /// credit note origin, and that origin is what later blocks ToInvoiceUbl. As with invoices,
    /// only the first of each repeated reference, period and delivery element is kept.
    /// CreditNoteLine is dereferenced without a null check.
    /// </summary>
    public static EboInvoiceWithFiles FromUbl(
        CreditNoteType ublCreditNote)
    {
        // Shared attachment bucket, filled while the additional document references are mapped.
        // Entries with the same key collapse into one.
        var fileBucket = new Dictionary<string, EboEmbeddedFile>();
        // Trimmed once so that totals and taxes are created with the same currency code.
        var currencyCode = ublCreditNote.DocumentCurrencyCode.Value.Trim();

        // AdditionalDocuments is mapped inside the initializer before EmbeddedFiles reads the
        // bucket, so the order of these two assignments matters.
        return new EboInvoiceWithFiles()
        {
            Invoice = new EboInvoice
            {
                Id = ublCreditNote.ID.Value.Trim(),
                SourceFormat = EnvoiceMessageFormat.UblCreditNote,
                IssueDate = ublCreditNote.IssueDate.Value.Date.ToDateOnly(),
                PreviousInvoices = EboInvoiceReference.FromUblList(ublCreditNote.BillingReference),
                DocumentType = EboConstants.Enums.GetDocumentType(ublCreditNote.CreditNoteTypeCode.Value),
                DocumentCurrencyCode = ublCreditNote.DocumentCurrencyCode.Value.Trim(),
                TaxCurrencyCode = ublCreditNote.TaxCurrencyCode?.Value?.Trim(),
                TaxPointDate = ublCreditNote.TaxPointDate?.Value.NullIfDefault().ToDateOnly(),
                BuyerReference = ublCreditNote.BuyerReference?.Value?.Trim(),

                ContractReference = ublCreditNote.ContractDocumentReference?.FirstOrDefault()?.ID?.Value?.Trim(),
                OrderBuyerReference = ublCreditNote.OrderReference?.ID.Value?.Trim(),
                AccountingReference = ublCreditNote.AccountingCost?.Value?.Trim(),
                OrderSellerReference = ublCreditNote.OrderReference?.SalesOrderID?.Value?.Trim(),
                PaymentTermsNote = ublCreditNote.PaymentTerms?.FirstOrDefault()?.Note?.FirstOrDefault()?.Value?.Trim(),

                Notes = ublCreditNote.Note?.Where(r => !r.Value.IsNullOrWhitespace()).Select(x => x.Value.Trim()).ToList() ?? new List<string>(),
                InvoicePeriod = ublCreditNote.InvoicePeriod?.Select(x => EboInvoicePeriod.FromUbl(x)).FirstOrDefault(),

                AdditionalDocuments = ublCreditNote.AdditionalDocumentReference?
                    .Select((r, i) => EboDocumentReferenceWithAttachment.FromUbl(r, i, fileBucket))
                    .ToList() ?? new List<EboDocumentReferenceWithAttachment>(),

                Seller = EboParty.FromUbl(ublCreditNote.AccountingSupplierParty.Party),

                Buyer = EboParty.FromUbl(ublCreditNote.AccountingCustomerParty.Party),

                PaymentMeans = ublCreditNote.PaymentMeans?
                    .Select(r => EboPaymentMeans.FromUbl(r))
                    .ToList() ?? new List<EboPaymentMeans>(),

                MonetaryTotal = EboMonetaryTotal.FromUbl(
                    ublCreditNote.LegalMonetaryTotal,
                    currencyCode
                ),

                TaxBreakdown = EboTaxBreakdown.FromUbl(
                    ublCreditNote.TaxTotal,
                    currencyCode
                ),

                AllowanceCharges = ublCreditNote.AllowanceCharge?
                .Select(x => EboAllowanceCharge.FromUbl(x))
                .ToList() ?? new List<EboAllowanceCharge>(),

                Lines = ublCreditNote.CreditNoteLine
                    .Select(r => EboInvoiceLine.FromUbl(r))
                    .ToList(),

                Delivery = ublCreditNote.Delivery?
                    .Select(r => EboDelivery.FromUbl(r))
                    .FirstOrDefault()
            },
            EmbeddedFiles = fileBucket.Values.ToList()
        };
    }

    /// <summary>
    /// Writes the model back as a UBL 2.1 invoice for the national e-invoicing system. Empty note,
    /// payment means and allowance lists become null, so those elements are omitted from the
    /// output. Lines are always written, and every additional document is passed its position index
    /// together with the embedded files.
    /// </summary>
    public static InvoiceType ToInvoiceUbl(EboInvoiceWithFiles ebo)
    {
        // Only documents that were read from a UBL invoice can be written back as one. A credit
        // note, or any other source format, is rejected here instead of being written out under
        // the wrong root element.
        if (ebo.Invoice.SourceFormat != EnvoiceMessageFormat.UblInvoice)
        {
            throw EnumNotSupportedException.Create(ebo.Invoice.SourceFormat);
        }

        // Each embedded file is looked up by its key while the attachments are rebuilt.
        // ToDictionary throws if two embedded files share a key, so keys in EmbeddedFiles must be
        // unique. A document whose attachment key is missing from this dictionary depends on how
        // EboDocumentReferenceWithAttachment.ToUbl handles that case.
        var embeddedDict = ebo.EmbeddedFiles.ToDictionary(x => x.Key);
        // The tax totals are produced together with the monetary total rather than from
        // TaxBreakdown. Both UBL elements therefore come from the same EboMonetaryTotal, and
        // changes to how totals are split must be made in EboMonetaryTotal.ToUbl.
        var (monetaryTotal, taxTotals) = EboMonetaryTotal.ToUbl(ebo.Invoice.MonetaryTotal);

        // UBLVersionID and CustomizationID are fixed here and do not depend on the values that
        // were read. Every output therefore declares the same version and customization, whatever
        // the source document declared.
        return new InvoiceType
        {
            UBLVersionID = "2.1",
            CustomizationID = "urn:cen.eu:en16931:2017#compliant#urn:efactura.mfinante.ro:CIUS-RO:1.0.1",

            ID = ebo.Invoice.Id,

            IssueDate = ebo.Invoice.IssueDate.ToDateTime(),
            InvoiceTypeCode = ((int)ebo.Invoice.DocumentType).ToString(),
            DocumentCurrencyCode = ebo.Invoice.DocumentCurrencyCode,
            TaxCurrencyCode = ebo.Invoice.TaxCurrencyCode,
            TaxPointDate = ebo.Invoice.TaxPointDate?.ToDateTime(),
            DueDate = ebo.Invoice.DueDate?.ToDateTime(),

            BuyerReference = ebo.Invoice.BuyerReference,
            AccountingCost = ebo.Invoice.AccountingReference,

            OrderReference = ebo.Invoice.OrderBuyerReference is not null || ebo.Invoice.OrderSellerReference is not null
            ? new() { ID = ebo.Invoice.OrderBuyerReference, SalesOrderID = ebo.Invoice.OrderSellerReference }
            : null,

            ProjectReference = ebo.Invoice.ProjectReference is not null
            ? new() { new() { ID = ebo.Invoice.ProjectReference } }
            : null,

            ContractDocumentReference = ebo.Invoice.ContractReference is not null
            ? new() { new() { ID = ebo.Invoice.ContractReference } }
            : null,

            PaymentTerms = ebo.Invoice.PaymentTermsNote is null
            ? null
            : new()
            {
                new()
                {
                    // Exactly one payment terms element holding one note is written. This mirrors
                    // FromUbl, which reads only the first note of the first payment terms element.
                    Note = new()
                    {
                        new() { Value = ebo.Invoice.PaymentTermsNote }
                    }
                }
            },

            Note = ebo.Invoice.Notes == null || ebo.Invoice.Notes.Count == 0
            ? null
            : ebo.Invoice.Notes.Select(r => new TextType { Value = r }).ToList(),

            BillingReference = EboInvoiceReference.ToUblList(ebo.Invoice.PreviousInvoices),

            InvoicePeriod = ebo.Invoice.InvoicePeriod is not null
            ? new() { EboInvoicePeriod.ToUbl(ebo.Invoice.InvoicePeriod) }
            : null,

            AdditionalDocumentReference = ebo.Invoice.AdditionalDocuments == null
            ? null
            : ebo.Invoice.AdditionalDocuments
                .Select((r, i) => EboDocumentReferenceWithAttachment.ToUbl(r, i, embeddedDict))
                .ToList(),

            AccountingSupplierParty = new SupplierPartyType
            {
                Party = EboParty.ToUbl(ebo.Invoice.Seller)
            },

            AccountingCustomerParty = new CustomerPartyType
            {
                Party = EboParty.ToUbl(ebo.Invoice.Buyer)
            },

            Delivery = ebo.Invoice.Delivery is not null
            ? new() { EboDelivery.ToUbl(ebo.Invoice.Delivery) }
            : null,

            PaymentMeans = ebo.Invoice.PaymentMeans == null || !ebo.Invoice.PaymentMeans.Any()
            ? null
            : ebo.Invoice.PaymentMeans.Select(r => EboPaymentMeans.ToUbl(r)).ToList(),

            LegalMonetaryTotal = monetaryTotal,
            TaxTotal = taxTotals,

            AllowanceCharge = ebo.Invoice.AllowanceCharges == null || ebo.Invoice.AllowanceCharges.Count == 0
            ? null
            : ebo.Invoice.AllowanceCharges
                .Select(x => EboAllowanceCharge.ToUbl(x))
                .ToList(),

            InvoiceLine = ebo.Invoice.Lines
                .Select(r => EboInvoiceLine.ToInvoiceUbl(r))
                .ToList()
        };
    }

}
