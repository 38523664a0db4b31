/*
 * Lists stored replies as summaries, optionally narrowed to one import job and to one tracked
 * client. Each reply is paired with the invoice its target upload id points at, when that invoice
 * exists. The query is built up as an IQueryable and run once with a projection, plus a second
 * existence check only when nothing matched.
 */
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Dapper;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;
[Service]
public class ListReplies
{
    private readonly InspectorDbContext db;
    public ListReplies(InspectorDbContext db)
    {
        this.db = db;
    }

    public class Response
    {
        public bool IsEmptyArchive {
            get;
            set;
        }
        public List<ReplySummary> Items { get; set; } = new();
    }

    public class Payload
    {
        public long? ImportJobId {
            get;
            set;
        }
        public long? ClientId {
            get;
            set;
        }
    }

    /// <summary>
    /// Each reply comes with the invoice whose upload it answers, when that invoice is stored.
    /// </summary>
    public async Task<Response> List(Payload payload)
    {
        var replies = db.DocReplies.AsQueryable();

        if (payload.ImportJobId.HasValue)
        {
            // The inner join keeps only replies whose id appears as a message of the requested
            // import job.
            replies =
                from q in replies
                join tgi in db.TrackingGroupMessages
                    on q.Id equals tgi.MessageId
                where tgi.ImportJobId == payload.ImportJobId.Value
                select q;
        }

        // Left join: a reply with no invoice of matching upload id still appears, with a null
        // invoice.
        var query =
            from r in replies
            join inv in db.DocInvoices on r.TargetUploadId equals inv.UploadId into invoices
            from inv in invoices.DefaultIfEmpty()
            select new { Reply = r, Invoice = inv };

        if (payload.ClientId.HasValue)
        {
            var client = await db.TrackedClients.Where(r => r.Id == payload.ClientId.Value).FirstOrDefaultAsync();
            Guard.NullEntity(client, payload.ClientId);
            // Replies without a matched invoice are dropped here, and the client matches when its
            // partner key equals either the buyer's or the seller's key.
            query = query.Where(r => r.Invoice != null
                && (r.Invoice.Buyer!.Key == client.PartnerKey || r.Invoice.Seller!.Key == client.PartnerKey));
        }

        var items = await query.Select(r => new ReplySummary
        {
            MessageId = r.Reply.Id,
            InvoiceId = r.Invoice == null ? null : r.Invoice.Id,
            UploadDateTime = r.Reply.UploadDateTime,
            InvoiceDocumentId = r.Invoice == null ? null : r.Invoice.DocumentId,
            TargetUploadId = r.Reply.TargetUploadId,
            ReplyBody = r.Reply.ReplyBody,
            Seller = r.Invoice == null ? null : new ReplySummaryParty
            {
                PartyKey = r.Invoice.Seller!.Key,
                FiscalId = r.Invoice.Seller.FiscalId,
                LegalName = r.Invoice.Seller.LegalName
            },
            Buyer = r.Invoice == null ? null : new ReplySummaryParty
            {
                PartyKey = r.Invoice.Buyer!.Key,
                FiscalId = r.Invoice.Buyer.FiscalId,
                LegalName = r.Invoice.Buyer.LegalName
            }
        }).ToListAsync();

        return new Response
        {
            Items = items,
            IsEmptyArchive = items.Count == 0 && !await db.DocReplies.AnyAsync()
        };
    }
}
