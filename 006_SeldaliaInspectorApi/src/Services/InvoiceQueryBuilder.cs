/*
 * Builds a deferred invoice query for a search request and returns it without running it. Each
 * invoice is first paired with a flag telling whether its document hash has a valid signature from
 * a known certificate. Optional import-job, client, quick-search, general, buyer, seller, date and
 * attachment filters are then added one after another, and they all combine with AND. Only the
 * client lookup touches the database during the build, and the caller runs the returned query.
 */
using Seldalia.Envoice;
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Seldalia.Utilities.Database;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

public static class InvoiceQueryBuilder
{
    public static async Task<IQueryable<InvoiceQueryEntry>> Build(
        InspectorDbContext db,
        InvoiceCompleteFilters payload
    )
    {
        // Collects the document hashes of signatures that have a valid envelope and whose
        // certificate thumbprint is in KnownCertificates. Distinct keeps one row per hash even
        // when several signatures or certificates match.
        var sigValid = db
            .SpvSignatures.Where(s => s.IsValidEnvelope)
            .Join(
                db.KnownCertificates,
                s => s.CertThumb,
                cert => cert.Thumbprint,
                (s, cert) => new { DocHash = s.DocHash }
            )
            .Distinct();

        // GroupJoin keeps every invoice, even one with no matching hash. HasValidSig is true when
        // at least one qualifying hash matches and false otherwise, so invoices without signatures
        // are kept and flagged false.
        var query = db.DocInvoices.GroupJoin(
            sigValid,
            inv => inv.DocHash,
            sig => sig.DocHash,
            (inv, sigGroup) => new InvoiceQueryEntry { Invoice = inv, HasValidSig = sigGroup.Any() }
        );

        if (payload.ImportJobId != null)
        {
            // The inner join keeps only invoices with a tracking row for the requested import job.
            // An invoice appears once for each matching tracking row.
            query = query
                .Join(
                    db.TrackingGroupMessages,
                    q => q.Invoice.Id,
                    tgi => tgi.MessageId,
                    (q, tgi) => new { q, tgi }
                )
                .Where(r => r.tgi.ImportJobId == payload.ImportJobId.Value)
                .Select(r => r.q);
        }

        if (payload.ClientId != null)
        {
            // The client lookup runs during the build, before the query itself executes. Its
            // PartnerKey is captured into the filter below.
            var client = await db.TrackedClients.FirstOrDefaultAsync(r =>
                r.Id == payload.ClientId.Value
            );
            // Called before client.PartnerKey is read in the filter below.
            Guard.NullEntity(client, payload.ClientId);
            // Keeps invoices where the client is the buyer or the seller.
            query = query.Where(r =>
                r.Invoice.Buyer.Key == client.PartnerKey
                || r.Invoice.Seller.Key == client.PartnerKey
            );
        }

        if (!string.IsNullOrWhiteSpace(payload.Filters?.QuickSearch))
        {
            // For example, "ABC" becomes "%ABC%", which matches any value containing ABC. The text
            // is passed through EscapeLikePattern before the wildcards are added.
            var quickSearch = $"%{payload.Filters.QuickSearch.EscapeLikePattern()}%";
            // The same escape character is passed to every Like call so the database reads escaped
            // characters in the search text the same way as EscapeLikePattern wrote them.
            var escape = QueryingExtensions.LikeEscapeChar.ToString();

            // A row matches when any one of the nine document, upload, download or party fields
            // contains the text.
            query = query.Where(r =>
                EF.Functions.Like(r.Invoice.DocumentId, quickSearch, escape)
                || EF.Functions.Like(r.Invoice.UploadId, quickSearch, escape)
                || EF.Functions.Like(r.Invoice.DownloadId, quickSearch, escape)
                || EF.Functions.Like(r.Invoice.Buyer.FiscalId, quickSearch, escape)
                || EF.Functions.Like(r.Invoice.Buyer.TradeRegistryId, quickSearch, escape)
                || EF.Functions.Like(r.Invoice.Buyer.LegalName, quickSearch, escape)
                || EF.Functions.Like(r.Invoice.Seller.FiscalId, quickSearch, escape)
                || EF.Functions.Like(r.Invoice.Seller.TradeRegistryId, quickSearch, escape)
                || EF.Functions.Like(r.Invoice.Seller.LegalName, quickSearch, escape)
            );
        }

        if (payload.Filters?.General is { } general)
        {
            // A null WithAttachments, WithReplies or WithExternalCurrency counts as false and adds
            // no filter. WithExternalCurrency keeps "EUR" and drops "RON". When SignatureStatus is
            // neither Valid nor Invalid, no signature filter is added.
            query = query
                .WhereLikeIfNotEmpty(general.Number, x => x.Invoice.DocumentId)
                .WhereLikeIfNotEmpty(general.Currency, x => x.Invoice.DocumentCurrencyCode)
                .WhereLikeIfNotEmpty(general.UploadId, x => x.Invoice.UploadId)
                .WhereLikeIfNotEmpty(general.DownloadId, x => x.Invoice.DownloadId)
                .WhereIf(general.WithAttachments ?? false, x => x.Invoice.EmbeddedFilesCount > 0)
                .WhereIf(general.WithReplies ?? false, x => x.Invoice.ReplyCount > 0)
                .WhereIf(
                    general.WithExternalCurrency ?? false,
                    x => x.Invoice.DocumentCurrencyCode != "RON"
                )
                .WhereIfNotNull(
                    general.DocumentType,
                    val => x => x.Invoice.DocumentType == val
                )
                .WhereIf(
                    general.SignatureStatus == SignatureStatus.Valid,
                    x => x.HasValidSig == true
                )
                .WhereIf(
                    general.SignatureStatus == SignatureStatus.Invalid,
                    x => x.HasValidSig == false
                );
        }

        if (payload.Filters?.Buyer is { } buyer)
        {
            // Buyer criteria apply only to the buyer party. An invoice matching them on the seller
            // side is not kept.
            query = query
                .WhereIfNotNull(buyer.KeyType, val => x => x.Invoice.Buyer.KeyType == val)
                .WhereLikeIfNotEmpty(buyer.FiscalId, x => x.Invoice.Buyer.FiscalId)
                .WhereLikeIfNotEmpty(buyer.TradeRegistryId, x => x.Invoice.Buyer.TradeRegistryId)
                .WhereLikeIfNotEmpty(buyer.Name, x => x.Invoice.Buyer.LegalName);
        }

        if (payload.Filters?.Seller is { } seller)
        {
            query = query
                .WhereIfNotNull(seller.KeyType, val => x => x.Invoice.Seller.KeyType == val)
                .WhereLikeIfNotEmpty(seller.FiscalId, x => x.Invoice.Seller.FiscalId)
                .WhereLikeIfNotEmpty(seller.TradeRegistryId, x => x.Invoice.Seller.TradeRegistryId)
                .WhereLikeIfNotEmpty(seller.Name, x => x.Invoice.Seller.LegalName);
        }

        if (payload.Filters?.UploadDate is { } uploadDate)
        {
            // Both bounds are inclusive, and each bound is applied only when it is set, so a range
            // can be open on either side.
            query = query
                .WhereIfNotNull(uploadDate.Start, val => x => x.Invoice.UploadDate >= val)
                .WhereIfNotNull(uploadDate.Stop, val => x => x.Invoice.UploadDate <= val);
        }

        if (payload.Filters?.IssueDate is { } issueDate)
        {
            // The issue-date range works the same way as the upload range, with inclusive bounds.
            query = query
                .WhereIfNotNull(issueDate.Start, val => x => x.Invoice.IssueDate >= val)
                .WhereIfNotNull(issueDate.Stop, val => x => x.Invoice.IssueDate <= val);
        }

        if (payload.Filters?.DueDate is { } dueDate)
        {
            // The due-date range also uses inclusive bounds, with each one optional.
            query = query
                .WhereIfNotNull(dueDate.Start, val => x => x.Invoice.DueDate >= val)
                .WhereIfNotNull(dueDate.Stop, val => x => x.Invoice.DueDate <= val);
        }

        if (payload.Filters?.General?.AttachmentType is not null)
        {
            // AttachmentType holds a single value, so at most one of these filters is active. The
            // Excel filter accepts either of two spreadsheet MIME types, and the Image filter
            // matches any type starting with "image/". Any other AttachmentType value adds no
            // filter.
            query = query
                .WhereIf(
                    payload.Filters.General.AttachmentType == AttachmentType.Pdf,
                    x =>
                        x.Invoice.EmbeddedFiles.Any(y =>
                            y.MimeType == EboMimeType.Pdf.MimeType
                        )
                )
                .WhereIf(
                    payload.Filters.General.AttachmentType == AttachmentType.Csv,
                    x =>
                        x.Invoice.EmbeddedFiles.Any(y =>
                            y.MimeType == EboMimeType.Csv.MimeType
                        )
                )
                .WhereIf(
                    payload.Filters.General.AttachmentType == AttachmentType.Excel,
                    x =>
                        x.Invoice.EmbeddedFiles.Any(y =>
                            y.MimeType == EboMimeType.ExcelNew.MimeType
                            || y.MimeType == EboMimeType.OpenDocSheet.MimeType
                        )
                )
                .WhereIf(
                    payload.Filters.General.AttachmentType == AttachmentType.Image,
                    x =>
                        x.Invoice.EmbeddedFiles.Any(y =>
                            y.MimeType.StartsWith("image/")
                        )
                );
        }

        // The query is returned unexecuted, so the caller can add paging or sorting before running
        // it.
        return query;
    }
}
