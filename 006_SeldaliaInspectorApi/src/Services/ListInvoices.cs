using Seldalia.InspectorApi.Data;
using Seldalia.InspectorResources;
using Seldalia.Utilities.Database;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

public class InvoiceCompleteFilters
{
    public long? ImportJobId { get; set; }
    public InvoiceFilters? Filters { get; set; }
    public long? ClientId { get; set; }
}


public class InvoiceFilters
{
    public GeneralFilters? General { get; set; }
    public PartnerFilters? Buyer { get; set; }
    public PartnerFilters? Seller { get; set; }
        
    /// <summary>
    /// Each date range is optional; a null range and a range with both ends null both leave that
    /// date unconstrained.
    /// </summary>
    public DateRange? UploadDate { get; set; }
    public DateRange? IssueDate { get; set; }
    public DateRange? DueDate { get; set; }
        
    public string? QuickSearch { get; set; }
}

public class GeneralFilters
{
    public string? Number { get; set; }
    public string? UploadId { get; set; }
    public string? DownloadId { get; set; }
    public string? Currency { get; set; }
    public bool? WithAttachments { get; set; }
    public SignatureStatus? SignatureStatus { get; set; }
    public bool? WithReplies { get; set; }
    public bool? WithExternalCurrency { get; set; }
    public AttachmentType? AttachmentType { get; set; }
    public Envoice.EboDocumentType? DocumentType { get; set; }

}
    
public class PartnerFilters
{
    public Envoice.PartyKeyType? KeyType { get; set; }
    public string? FiscalId { get; set; }
    public string? TradeRegistryId { get; set; }
    public string? Name { get; set; }
}
    
public class DateRange
{
    /// <summary>
    /// Signifies the start date. If null, it means it's an open range
    /// </summary>
    public DateOnly? Start { get; set; }
    /// <summary>
    /// Signifies the stop date. If null, it means it's an open range
    /// </summary>
    public DateOnly? Stop { get; set; }
}

/// <summary>
/// Pairs an invoice row with whether its signature is valid, the value copied into
/// HasValidSignature.
/// </summary>
public class InvoiceQueryEntry
{
    public Data.DbSpvDocInvoice Invoice { get; set; }
    public bool HasValidSig { get; set; }
}
    

[Service]
public class ListInvoices(InspectorDbContext db)
{
    /// <summary>
    /// Carries the same filter fields as InvoiceCompleteFilters, plus the sort order.
    /// </summary>
    public class Payload
    {
        public long? ImportJobId { get; set; }
        public InvoiceFilters? Filters { get; set; }
        public long? ClientId { get; set; }
        public InvoiceSorting? Sorting { get; set; }
    }
    
    public class Response
    {
        /// <summary>
        /// Kept separate from an empty Invoices list, which can also come from filters that match
        /// nothing.
        /// </summary>
        public bool IsEmptyArchive { get; set; }
        public List<InvoiceSummary> Invoices { get; set; } = [];
        public List<InvoiceSummaryParty> Parties { get; set; } = [];
    }
    
    public class InvoiceSorting
    {
        /// <summary>
        /// Required with no default, so a sorting object cannot be built without naming the field
        /// to order by.
        /// </summary>
        public required string OrderField { get; set; }
        public SortDirection Direction { get; set; }
    }
}


public class InvoiceSummary
{
    public long MessageId { get; set; }
    public string? UploadId { get; set; }
    public string? DownloadId { get; set; }
    public DateOnly? UploadDate { get; set; }
    public required string DocumentId { get; set; }
    public DateOnly IssueDate { get; set; }
    public DateOnly? DueDate { get; set; }
    public Envoice.EboDocumentType DocumentType { get; set; }
    public required string DocumentCurrencyCode { get; set; }
    
    public int EmbeddedFilesCount { get; set; }
    public int ReplyCount { get; set; }
    
    /// <summary>
    /// Refers to an entry in Response.Parties by its Hash, so each party is sent once per page
    /// instead of once per invoice.
    /// </summary>
    public required string SellerHash { get; set; }
    public required string BuyerHash { get; set; }

    /// <summary>
    /// Amounts are doubles, so sums and comparisons of them can carry rounding error.
    /// </summary>
    public double LineTotal { get; set; }
    public double TaxTotal { get; set; }
    public double DocumentTotal { get; set; }
    public double PayableAmount { get; set; }
    public double PrepaidAmount { get; set; }
    
    public bool HasValidSignature { get; set; }
}

public class InvoiceSummaryParty
{
    public required string Hash { get; set; }
    /// <summary>
    /// Hash is the value that SellerHash and BuyerHash in InvoiceSummary point to.
    /// </summary>
    public required string Key { get; set; }
    public required  Envoice.PartyKeyType KeyType { get; set; }
    public required  string FiscalId { get; set; }
    public required  string LegalName { get; set; }
}
