/*
 * Loads file content stored in the database under a content hash and converts it from its stored
 * format to raw bytes. It then checks the SHA-256 of the result against the hash. It returns null
 * when no row has that hash and throws on a mismatch.
 */
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class ReadRegistryFileBytes
{
    private readonly InspectorDbContext _db;

    public ReadRegistryFileBytes(InspectorDbContext db)
    {
        this._db = db;
    }

    public async Task<byte[]?> Read(string hash)
    {
        var file = await this._db.RegistryFileContent.AsNoTracking().Where(r => r.Hash == hash)
            .FirstOrDefaultAsync();
        if (file == null)
        {
            return null;
        }

        var bytes = FileHelpers.GetRawBytes(file.Content, file.StorageFormat);
        var contentHash = FileUtils.CalculateSha256(bytes);
        if (contentHash != file.Hash || contentHash != hash)
        {
            throw new Exception("Hash mismatch");
        }

        return bytes;
    }
}
