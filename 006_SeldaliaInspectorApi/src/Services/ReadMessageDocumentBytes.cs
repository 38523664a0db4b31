/*
 * Returns the document bytes of one message, located by its document hash. Registry content is
 * tried first. Only when it is missing is the file read through the tracked-file records, with the
 * registry lookup turned off there because it has already missed.
 */
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class ReadMessageDocumentBytes
{
    private readonly InspectorDbContext _db;
    private readonly ReadTrackedFileBytes _readTrackedFileBytes;
    private readonly ReadRegistryFileBytes _readRegistryFileBytes;

    public ReadMessageDocumentBytes(
        InspectorDbContext db, ReadTrackedFileBytes readTrackedFileBytes, ReadRegistryFileBytes readRegistryFileBytes
    )
    {
        this._db = db;
        this._readTrackedFileBytes = readTrackedFileBytes;
        this._readRegistryFileBytes = readRegistryFileBytes;
    }

    public async Task<Result> Read(long messageId)
    {
        var msg = await this._db.Messages.Where(r => r.Id == messageId).FirstOrDefaultAsync();
        Guard.NotNull(msg, messageId.ToString());

        byte[]? bytes = await this._readRegistryFileBytes.Read(msg.DocHash);
        if (bytes != null)
        {
            return new()
            {
                Bytes = bytes
            };
        }

        var files = await this._db.TrackedFiles.AsNoTracking()
            .Where(r => r.Hash == msg.DocHash)
            .OrderByDescending(r => r.Id)
            .ToListAsync();

        // No tracked file with this hash means the bytes cannot be found anywhere, so the read
        // fails with an exception.
        if (files.Count == 0)
        {
            throw new Exception($"Missing files for invoice {messageId}");
        }

        // Among copies of the same content, the shallowest is read, so a file directly on disk
        // (depth 0) wins over one inside an archive. OrderBy is stable, so ties keep the highest
        // id first.
        var lowestDepthFile = files.OrderBy(r => r.Depth).First();

        var lowestDepthFileWContent = await this._readTrackedFileBytes.Read(lowestDepthFile.Id, false);
        return new()
        {
            Bytes = lowestDepthFileWContent.Content
        };
    }

    public class Result
    {
        public required byte[] Bytes { get; set; }
    }
}
