/*
 * Lists invoices for the inspector API. ListInvoices.List passes the caller's filters to
 * InvoiceQueryBuilder.Build, orders the returned query by a caller-chosen field, and projects each
 * row into an InvoiceSummary. It then loads the registry parties whose hashes those summaries
 * name, so each party travels once in its own list instead of inside every invoice. When no
 * invoice matches, one more query tells whether the invoice table is empty altogether. Sort field
 * names match regardless of case, and an unknown name throws ArgumentException.
 */
using Seldalia.InspectorApi.Data;
using Seldalia.InspectorResources;
using Seldalia.Utilities.Database;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

/// <summary>
/// List copies Payload's three filter members into this and leaves Sorting out, so the query
/// builder never sees the ordering.
/// </summary>
public class InvoiceCompleteFilters
{
    public long? ImportJobId { get; set; }
    public InvoiceFilters? Filters { get; set; }
    public long? ClientId { get; set; }
}


/// <summary>
/// Every member is nullable and List passes the object through unchanged, so how a null or empty
/// filter is treated is decided inside InvoiceQueryBuilder.Build.
/// </summary>
public class InvoiceFilters
{
    public GeneralFilters? General { get; set; }
    public PartnerFilters? Buyer { get; set; }
    public PartnerFilters? Seller { get; set; }
        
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
/// Matches what List reads from each row of the built query: the invoice entity plus a signature
/// flag that can also be sorted on as "hasvalidsignature".
/// </summary>
public class InvoiceQueryEntry
{
    public DbSpvDocInvoice Invoice { get; set; }
    public bool HasValidSig { get; set; }
}
    

[Service]
public class ListInvoices(InspectorDbContext db)
{
    /// <summary>
    /// Sorting may be null, in which case List falls back to newest uploads first.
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
        /// True only when the filtered result is empty and the invoice table has no rows at all,
        /// which separates "nothing matched" from "nothing was ever uploaded".
        /// </summary>
        public bool IsEmptyArchive { get; set; }
        public List<InvoiceSummary> Invoices { get; set; } = [];
        public List<InvoiceSummaryParty> Parties { get; set; } = [];
    }
    
    /// <summary>
    /// OrderField is compared after ToLowerInvariant, so "IssueDate", "issuedate" and "ISSUEDATE"
    /// all select the issue-date ordering.
    /// </summary>
    public class InvoiceSorting
    {
        public required string OrderField { get; set; }
        public SortDirection Direction { get; set; }
    }

    public async Task<Response> List(Payload payload)
    {
        // Ordering is applied after the builder returns, so the builder stays unaware of sorting.
        var query = await InvoiceQueryBuilder.Build(db, new InvoiceCompleteFilters { Filters = payload.Filters, ClientId = payload.ClientId, ImportJobId = payload.ImportJobId });

        // Without a sorting, the newest uploads come first.
        var sorting = payload.Sorting ?? new InvoiceSorting { OrderField = nameof(InvoiceSummary.UploadDate), Direction = SortDirection.Descending };
        var direction = sorting.Direction;
        // The default "UploadDate" lowercases to "uploaddate", which sorts by UploadDateTime
        // rather than by the date-only UploadDate that is projected, so two uploads on the same
        // day still come in time order. "seller" and "buyer" sort by the related party's
        // LegalName. Any other name throws before a query is sent to the database.
        query = sorting.OrderField.ToLowerInvariant() switch
        {
            "documentid" => query.OrderByDirection(direction, r => r.Invoice.DocumentId),
            "issuedate" => query.OrderByDirection(direction, r => r.Invoice.IssueDate),
            "duedate" => query.OrderByDirection(direction, r => r.Invoice.DueDate),
            "uploaddate" => query.OrderByDirection(direction, r => r.Invoice.UploadDateTime),
            "uploadid" => query.OrderByDirection(direction, r => r.Invoice.UploadId),
            "downloadid" => query.OrderByDirection(direction, r => r.Invoice.DownloadId),
            "documenttype" => query.OrderByDirection(direction, r => r.Invoice.DocumentType),
            "documentcurrencycode" => query.OrderByDirection(direction, r => r.Invoice.DocumentCurrencyCode),
            "embeddedfilescount" => query.OrderByDirection(direction, r => r.Invoice.EmbeddedFilesCount),
            "replycount" => query.OrderByDirection(direction, r => r.Invoice.ReplyCount),
            "linetotal" => query.OrderByDirection(direction, r => r.Invoice.LineTotal),
            "taxtotal" => query.OrderByDirection(direction, r => r.Invoice.TaxTotal),
            "documenttotal" => query.OrderByDirection(direction, r => r.Invoice.DocumentTotal),
            "payableamount" => query.OrderByDirection(direction, r => r.Invoice.PayableAmount),
            "prepaidamount" => query.OrderByDirection(direction, r => r.Invoice.PrepaidAmount),
            "seller" => query.OrderByDirection(direction, r => r.Invoice.Seller!.LegalName),
            "buyer" => query.OrderByDirection(direction, r => r.Invoice.Buyer!.LegalName),
            "hasvalidsignature" => query.OrderByDirection(direction, r => r.HasValidSig),
            _ => throw new ArgumentException($"Unknown order field {sorting.OrderField}")
        };

        // The projection is translated to SQL, so only these columns are read. The null-forgiving
        // operators let DocumentId and DocumentCurrencyCode fill required non-null strings. The
        // whole ordered result is loaded into memory, with no paging.
        var invoices = await query.Select(r => new InvoiceSummary
        {
            MessageId = r.Invoice.Id,
            UploadId = r.Invoice.UploadId,
            DownloadId = r.Invoice.DownloadId,
            UploadDate = r.Invoice.UploadDate,
            DocumentId = r.Invoice.DocumentId!,
            IssueDate = r.Invoice.IssueDate,
            DueDate = r.Invoice.DueDate,
            DocumentType = r.Invoice.DocumentType,
            DocumentCurrencyCode = r.Invoice.DocumentCurrencyCode!,
            EmbeddedFilesCount = r.Invoice.EmbeddedFilesCount,
            ReplyCount = r.Invoice.ReplyCount,
            SellerHash = r.Invoice.SellerHash,
            BuyerHash = r.Invoice.BuyerHash,
            LineTotal = r.Invoice.LineTotal,
            TaxTotal = r.Invoice.TaxTotal,
            DocumentTotal = r.Invoice.DocumentTotal,
            PayableAmount = r.Invoice.PayableAmount,
            PrepaidAmount = r.Invoice.PrepaidAmount,
            HasValidSignature = r.HasValidSig
        }).ToListAsync();

        // Each party is sent once, however many invoices name it.
        var partyHashes = invoices.SelectMany(r => new[] { r.SellerHash, r.BuyerHash }).Distinct().ToList();
        // The distinct hash list becomes a Contains filter in the query. With no invoices the list
        // is empty and no parties come back.
        var parties = await db.RegistryPartyVariants
            .Where(r => partyHashes.Contains(r.Hash))
            .Select(r => new InvoiceSummaryParty
            {
                Hash = r.Hash,
                Key = r.Key,
                KeyType = r.KeyType,
                FiscalId = r.FiscalId,
                LegalName = r.LegalName
            }).ToListAsync();

        // Because && short-circuits, the AnyAsync round trip to the database happens only when the
        // invoice list is empty.
        return new Response
        {
            Invoices = invoices,
            Parties = parties,
            IsEmptyArchive = invoices.Count == 0 && !await db.DocInvoices.AnyAsync()
        };
    }
}


/// <summary>
/// SellerHash and BuyerHash point to entries in Response.Parties by their Hash, so the client joins
/// the two lists itself.
/// </summary>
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
    
    public required string SellerHash { get; set; }
    public required string BuyerHash { get; set; }

    public double LineTotal { get; set; }
    public double TaxTotal { get; set; }
    public double DocumentTotal { get; set; }
    public double PayableAmount { get; set; }
    public double PrepaidAmount { get; set; }
    
    public bool HasValidSignature { get; set; }
}

/// <summary>
/// Hash is the key matched against InvoiceSummary.SellerHash and BuyerHash. The other fields come
/// straight from the registry party variant row.
/// </summary>
public class InvoiceSummaryParty
{
    public required string Hash { get; set; }
    public required string Key { get; set; }
    public required  Envoice.PartyKeyType KeyType { get; set; }
    public required  string FiscalId { get; set; }
    public required  string LegalName { get; set; }
}
