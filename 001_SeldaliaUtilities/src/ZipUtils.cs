using System.IO.Compression;

namespace Seldalia.Utilities;

public static class ZipUtils
{
    /// <summary> Read a ZipEntry to a byte array </summary>
    public static byte[] ReadToBytes(this ZipArchiveEntry entry)
    {
        using var entryStream = entry.Open();
        using var ms = new MemoryStream();
        
        // Copies the decompressed content, so the whole entry is held in memory.
        entryStream.CopyTo(ms);
        return ms.ToArray();
    }
}
