/*
 * Computes signature statistics for the archive, optionally narrowed to one tracked client.
 * Invoices are in scope when the client is seller or buyer, and replies are in scope when their
 * target invoice is. Each in-scope document counts as signed when any stored signature has the
 * same document hash. Signatures are also joined to discovered certificates to count signed
 * documents per thumbprint. Every discovered certificate is then listed with those counts and with
 * whether a known certificate shares its thumbprint.
 */
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class GetSignatureStats
{
    InspectorDbContext _db;

    public GetSignatureStats(InspectorDbContext db)
    {
        this._db = db;
    }

    public async Task<Response> Get(long? clientId)
    {
        // FirstAsync throws when a client id is given but no tracked client has it. A null id
        // leaves client null, which means no filtering.
        var client = clientId.HasValue
           ? await _db.TrackedClients.Where(r => r.Id == clientId).FirstAsync()
           : null;

        // invoices
        var invoicesQuery = _db.DocInvoices.AsQueryable();
        if (client != null)
        {
            invoicesQuery = invoicesQuery.Where(r => r.Seller!.Key == client.PartnerKey || r.Buyer!.Key == client.PartnerKey);
        }
        var totalInvoices = await invoicesQuery.CountAsync();
        // An invoice counts as signed when at least one signature row shares its document hash,
        // and several signatures still count it once. For example, 10 invoices of which 3 have
        // matching signatures give 3 signed.
        var signedInvoicesQuery = invoicesQuery.Where(r => _db.SpvSignatures
            .Any(s => s.DocHash == r.DocHash));
        var signedInvoices = await signedInvoicesQuery.CountAsync();

        // replies
        var repliesQuery = _db.DocReplies.AsQueryable();
        if (client != null)
        {
            // Replies are kept when their TargetUploadId equals the UploadId of an invoice where
            // the client is seller or buyer. Replies whose target matches no such invoice are left
            // out.
            repliesQuery = from r in repliesQuery
                           join i in _db.DocInvoices on r.TargetUploadId equals i.UploadId
                           where i.Seller!.Key == client.PartnerKey || i.Buyer!.Key == client.PartnerKey
                           select r;
        }

        var totalReplies = await repliesQuery.CountAsync();
        var signedRepliesQuery = repliesQuery.Where(r => _db.SpvSignatures
            .Any(s => s.DocHash == r.DocHash));
        var signedReplies = await signedRepliesQuery.CountAsync();

        // Only signatures whose thumbprint belongs to a discovered certificate and whose hash
        // matches an in-scope invoice are counted, so the per-certificate totals follow the client
        // filter.
        var invoiceCertsQuery = from s in _db.SpvSignatures
                                join cw in _db.RegistryFoundCertificates on s.CertThumb equals cw.Thumbprint
                                join i in invoicesQuery on s.DocHash equals i.DocHash
                                select new
                                {
                                    Certificate = cw,
                                    Invoice = i,
                                };
        // Grouping runs in the database and returns one row per thumbprint, holding the number of
        // joined invoice rows.
        var invoiceCountPerCert = await invoiceCertsQuery
            .GroupBy(r => r.Certificate.Thumbprint)
            .Select(r => new { Thumbprint = r.Key, Invoices = r.Count() })
            .ToListAsync();

        var replyCertsQuery = from s in _db.SpvSignatures
                              join cw in _db.RegistryFoundCertificates on s.CertThumb equals cw.Thumbprint
                              join i in repliesQuery on s.DocHash equals i.DocHash
                              select new
                              {
                                  Certificate = cw,
                                  Reply = i,
                              };

        var replyCountPerCert = await replyCertsQuery
            .GroupBy(r => r.Certificate.Thumbprint)
            .Select(r => new { Thumbprint = r.Key, Replies = r.Count() })
            .ToListAsync();

        // Joined over the thumbprints of both sides, so a certificate that signed only invoices or
        // only replies in scope keeps its counts.
        var certSummary = from t in invoiceCountPerCert.Select(r => r.Thumbprint).Union(replyCountPerCert.Select(r => r.Thumbprint))
                          join a in invoiceCountPerCert on t equals a.Thumbprint into f
                          from a in f.DefaultIfEmpty()
                          join b in replyCountPerCert on t equals b.Thumbprint into g
                          from b in g.DefaultIfEmpty()
                          select new { Thumbprint = t, Invoices = a != null ? a.Invoices : 0, Replies = b != null ? b.Replies : 0 };

        // Both certificate tables are loaded fully into memory, and the matching below does linear
        // searches over these lists and over certSummary.
        var localCertificates = await _db.RegistryFoundCertificates.ToListAsync();
        var knownCertificates = await _db.KnownCertificates.ToListAsync();
        // The total is taken from all stored signatures without client filtering, so it is
        // archive-wide even when a client id is given.
        var totalCertificatesQuery = from a in _db.SpvSignatures
                                     select a.CertThumb;
        var totalCertificates = await totalCertificatesQuery.Distinct().CountAsync();
        var totalSigned = new { Invoices = signedInvoices, Replies = signedReplies, Certificates = certSummary.Count(), TotalCertificates = totalCertificates };

        // One entry per discovered certificate; a matching known certificate marks it as known.
        var certificates = localCertificates.Select(cert =>
        {
            var known = knownCertificates.Where(r => r.Thumbprint == cert.Thumbprint).FirstOrDefault();

            var certDisplay = CertificateDisplayInfo.FromRegistry(cert);
            // A discovered certificate absent from certSummary has no in-scope signatures, so it
            // shows 0 invoices and 0 replies.
            var certSummaryAct = certSummary.Where(r => r.Thumbprint == cert.Thumbprint).FirstOrDefault();
            return new CertificateStatus
            {
                CertInfo = certDisplay,
                IsKnown = known != null,
                SignedInvoices = certSummaryAct?.Invoices ?? 0,
                SignedReplies = certSummaryAct?.Replies ?? 0,
            };
        }).ToList();

        // TotalCertificates counts distinct thumbprints across all signatures, while
        // KnownCertificates counts listed discovered certificates that are known. For example, 5
        // distinct signature thumbprints and 3 known discovered certificates give 2 unknown.
        var response = new Response()
        {
            Certificates = certificates,
            TotalInvoices = totalInvoices,
            SignedInvoices = totalSigned.Invoices,
            TotalReplies = totalReplies,
            SignedReplies = totalSigned.Replies,
            TotalCertificates = totalSigned.TotalCertificates,
            KnownCertificates = certificates.Count(r => r.IsKnown),
            IsEmptyArchive = false,
        };
        // The archive is marked empty only when there are no signature thumbprints, no in-scope
        // replies and no in-scope invoices. A client filter narrows only the reply and invoice
        // counts.
        if(response.TotalCertificates==0&&response.TotalReplies==0&&response.TotalInvoices==0)
        {
            response.IsEmptyArchive = true;
        }
        return response;
    }


    public class Response
    {
        public int TotalInvoices { get; set; }
        public int SignedInvoices { get; set; }
        /// <summary>
        /// Computed on read, so 10 total and 7 signed invoices give 3 unsigned.
        /// </summary>
        public int UnsignedInvoices => TotalInvoices - SignedInvoices;
        public int TotalReplies { get; set; }
        public int SignedReplies { get; set; }
        public int UnsignedReplies => TotalReplies - SignedReplies;
        public int TotalCertificates { get; set; }

        public int KnownCertificates { get; set; }
        public int UnknownCertificates => TotalCertificates - KnownCertificates;

        public required List<CertificateStatus> Certificates { get; set; }

        public bool IsEmptyArchive { get; set; }
    }

    public class CertificateStatus
    {
        public required CertificateDisplayInfo CertInfo { get; set; }
        public bool IsKnown { get; set; }
        public int SignedInvoices { get; set; }
        public int SignedReplies { get; set; }
    }
}
