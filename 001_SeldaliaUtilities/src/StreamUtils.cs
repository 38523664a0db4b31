/*
 * Reads a stream into a byte array. A MemoryStream is copied whole through ToArray, whatever its
 * position, while any other stream is read from its current position to the end.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Seldalia.Utilities;

public static class StreamUtils
{
    public static byte[] ReadFully(this Stream stream)
    {
        if (stream is MemoryStream ms) return ms.ToArray();

        using var msNew = new MemoryStream();
        stream.CopyTo(msNew);
        return msNew.ToArray();
    }

    public static async Task<byte[]> ReadFullyAsync(this Stream stream)
    {
        if (stream is MemoryStream ms) return ms.ToArray();

        using var msNew = new MemoryStream();
        await stream.CopyToAsync(msNew);
        return msNew.ToArray();
    }
}
