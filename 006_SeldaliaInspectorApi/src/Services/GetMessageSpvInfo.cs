/*
 * Builds a summary for one stored message: it reads the message row by id without change tracking,
 * then asks the signature-listing service for the signature check of the same id, and copies both
 * into a MessageSpvInfo.
 */
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class GetMessageSpvInfo
{
    InspectorDbContext _db;
    ListMessageSignatures _listSignatures;

    public GetMessageSpvInfo(InspectorDbContext db, ListMessageSignatures listSignatures)
    {
        this._db = db;
        this._listSignatures = listSignatures;
    }

    public async Task<MessageSpvInfo> Get(long messageId)
    {
        var message = await _db.Messages
            .Where(r => r.Id == messageId)
            .AsNoTracking()
            .FirstOrDefaultAsync();
        Guard.NullEntity(message, messageId);

        // The signature lookup runs after the row lookup and uses the same message id, and its
        // result goes into SignatureInfo unchanged.
        var signature = await _listSignatures.List(messageId);

        return new MessageSpvInfo
        {
            DownloadId = message.DownloadId,
            MessageId = message.Id,
            UploadId = message.UploadId,
            UploadDateTime = message.UploadDateTime,
            SignatureInfo = signature,
        };
    }
}

public class MessageSpvInfo
{
    public long MessageId { get; set; }

    public string? UploadId { get; set; }

    public string? DownloadId { get; set; }

    public DateTime? UploadDateTime { get; set; }
    public required SignatureCheckResult SignatureInfo { get; set; }
}
