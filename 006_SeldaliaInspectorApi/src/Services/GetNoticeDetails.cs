/*
 * Assembles details for one notice message from two sources: the notice row in the database and
 * the stored document, which is parsed as an EboNotice XML so its non-blank error messages can be
 * collected. It then tries to name the uploading party, first from a tracked client whose partner
 * key equals the uploader key, then from a registry party variant with that key. If neither
 * matches, Party stays null.
 */
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Seldalia.Envoice;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class GetNoticeDetails
{
    InspectorDbContext _db;
    ReadMessageDocumentBytes _readMessageDocument;

    public GetNoticeDetails(InspectorDbContext db, ReadMessageDocumentBytes readMessageDocumentBytes)
    {
        _db = db;
        _readMessageDocument = readMessageDocumentBytes;
    }

    public async Task<NoticeMessageDetails> Get(long messageId)
    {
        DbSpvDocNotice? dbNotice = await _db.DocNotices
            .Where(r => r.Id == messageId)
            .AsNoTracking()
            .FirstOrDefaultAsync();
        Guard.NullEntity(dbNotice, messageId);

        // The row and the document are both fetched by the same message id, and the document bytes
        // are handed straight to the XML parser.
        EboNotice notice = EboNotice.FromXml((await _readMessageDocument.Read(messageId)).Bytes);
        // UploadId is filled from EmbeddedUploadId, so both properties carry the same value.
        // Errors with null, empty or whitespace-only messages are dropped, so messages "X", "" and
        // null yield just "X".
        NoticeMessageDetails result = new()
        {
            UploaderKey = dbNotice.UploaderKey,
            EmbeddedUploadId = dbNotice.EmbeddedUploadId,
            EmbeddedUploaderFiscalId = dbNotice.EmbeddedUploaderFiscalId,
            Errors = notice.Errors.Select(r => r.Message).Where(r => string.IsNullOrWhiteSpace(r) == false).Select(r => r!).ToList(),
            DownloadId = dbNotice.DownloadId,
            UploadId = dbNotice.EmbeddedUploadId,
            MessageId = dbNotice.Id,
        };

        var tracked = await _db.TrackedClients
            .Where(r => r.PartnerKey == dbNotice.UploaderKey)
            .FirstOrDefaultAsync();
        // A tracked client takes precedence: its name is used, and the early return skips the
        // variant lookup.
        if (tracked != null)
        {
            result.Party = new NoticeSummaryParty()
            {
                FiscalId = dbNotice.EmbeddedUploaderFiscalId,
                LegalName = tracked.Name,
                PartyKey = tracked.PartnerKey,
            };
            return result;
        }

        // As a fallback, a registry party variant whose Key equals the uploader key supplies the
        // legal name, while the fiscal id still comes from the notice row.
        var variant = await _db.RegistryPartyVariants
            .Where(r => r.Key == dbNotice.UploaderKey)
            .FirstOrDefaultAsync();
        if (variant != null)
        {
            result.Party = new NoticeSummaryParty()
            {
                FiscalId = dbNotice.EmbeddedUploaderFiscalId,
                LegalName = variant.LegalName,
                PartyKey = dbNotice.UploaderKey,
            };
        }

        return result;
    }
}

public class NoticeMessageDetails
{
    public long MessageId { get; set; }
    public required string EmbeddedUploadId { get; set; }
    public required string UploaderKey { get; set; }
    public required string EmbeddedUploaderFiscalId { get; set; }
    public NoticeSummaryParty? Party { get; set; }
    public string? UploadId { get; set; }
    public string? DownloadId { get; set; }

    public List<string> Errors { get; set; } = new List<string>();
}
