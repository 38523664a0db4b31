/*
 * Builds a zip archive in memory. Entries are added one at a time with the fastest compression,
 * and CloseAndGetBytes finishes the archive and returns its bytes.
 */
using System.IO.Compression;

namespace Seldalia.Utilities;

public class ZipBuilder : IDisposable
{
    private MemoryStream _memoryStream;
    private ZipArchive _zip;

    public ZipBuilder()
    {
        _memoryStream = new MemoryStream();
        _zip = new ZipArchive(_memoryStream, ZipArchiveMode.Create);
    }

    public void AddBinary(string path, byte[] bytes, DateTime? lastWrite)
    {
        var entry = _zip.CreateEntry(path, CompressionLevel.Fastest);

        if (lastWrite.HasValue)
        {
            // The time returned by ToRomanianTime is stored with a zero offset.
            entry.LastWriteTime = new DateTimeOffset(lastWrite.Value.ToRomanianTime(), TimeSpan.Zero);
        }

        using (var entryStream = entry.Open())
        using (var ms = new MemoryStream(bytes))
        {
            ms.CopyTo(entryStream);
        }
    }

    /// <summary>
    /// Close zip and return bytes, which can be directly sent via File(...)
    /// </summary>
    public byte[] CloseAndGetBytes()
    {
        // Disposing the archive writes its central directory, so only the bytes read after this
        // form a complete zip; no entries can be added afterwards.
        _zip.Dispose();
        return _memoryStream.ToArray();
    }

    public void Dispose()
    {
        _zip?.Dispose();
        _memoryStream?.Dispose();
    }
}
