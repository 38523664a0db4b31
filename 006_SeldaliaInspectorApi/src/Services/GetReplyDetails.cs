/*
 * Builds details for one reply message from its database row and, when one can be found, the
 * invoice it answers. The target invoice is the first invoice row whose non-null UploadId equals
 * the reply's TargetUploadId. That invoice's seller and buyer are then looked up among registry
 * party variants by hash. When no invoice matches, TargetInvoice is null and the reply's own
 * fields are still returned.
 */
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class GetReplyDetails
{
    InspectorDbContext _db;

    public GetReplyDetails(InspectorDbContext db)
    {
        this._db = db;
    }

    public async Task<ReplyMessageDetails> Get(long messageId)
    {
        // Unlike the other lookups here, this query runs with change tracking enabled.
        var dbReply = await _db.DocReplies.Where(r => r.Id == messageId).FirstOrDefaultAsync();
        Guard.NullEntity(dbReply, messageId);

        ReplyTargetInvoiceInfo? targetInvoice = null;
        // The UploadId != null test stops a reply with a null TargetUploadId from matching
        // invoices that have no upload id.
        var dbTarget = await _db.DocInvoices.AsNoTracking().Where(r => r.UploadId != null && r.UploadId == dbReply.TargetUploadId).FirstOrDefaultAsync();
        if (dbTarget != null)
        {
            // FirstAsync requires a variant for each hash: if the seller or buyer hash has no
            // registry row, the call throws instead of leaving that party empty.
            var seller = await _db.RegistryPartyVariants.AsNoTracking().Where(r => r.Hash == dbTarget.SellerHash).FirstAsync();
            var buyer = await _db.RegistryPartyVariants.AsNoTracking().Where(r => r.Hash == dbTarget.BuyerHash).FirstAsync();
            targetInvoice = new ReplyTargetInvoiceInfo()
            {
                DocumentId = dbTarget.DocumentId,
                IssueDate = dbTarget.IssueDate,
                MessageId = dbTarget.Id,
                UploadId = dbTarget.UploadId,
                Buyer = new InvoiceSummaryParty()
                {
                    Hash = buyer.Hash,
                    Key = buyer.Key,
                    FiscalId = buyer.FiscalId,
                    KeyType = buyer.KeyType,
                    LegalName = buyer.LegalName,
                },
                Seller = new InvoiceSummaryParty()
                {
                    Hash = seller.Hash,
                    Key = seller.Key,
                    KeyType = seller.KeyType,
                    FiscalId = seller.FiscalId,
                    LegalName = seller.LegalName,
                },
            };
        }

        return new ReplyMessageDetails
        {
            ReplyBody = dbReply.ReplyBody,
            DownloadId = dbReply.DownloadId,
            UploadId = dbReply.UploadId,
            MessageId = dbReply.Id,
            TargetUploadId = dbReply.TargetUploadId,
            UploadDateTime = dbReply.UploadDateTime,
            TargetInvoice = targetInvoice,
        };
    }
}

/// <summary>
/// Get returns this type; TargetInvoice is null when no invoice carries the reply's target upload
/// id.
/// </summary>
public class ReplyMessageDetails
{
    public long MessageId { get; set; }

    public required string ReplyBody { get; set; }

    public string? UploadId { get; set; }
    public string? DownloadId { get; set; }
    public string? TargetUploadId { get; set; }
    public DateTime? UploadDateTime { get; set; }
    public ReplyTargetInvoiceInfo? TargetInvoice { get; set; }
}

public class ReplyTargetInvoiceInfo
{
    public long MessageId { get; set; }
    public required string DocumentId { get; set; }
    public string? UploadId { get; set; }
    public DateOnly IssueDate { get; set; }
    public required InvoiceSummaryParty Seller { get; set; }
    public required InvoiceSummaryParty Buyer { get; set; }
}
