/*
 * Decodes the embedded vatex.binz resource, gzip-compressed protobuf, into PackedVatexCode records
 * and hashes its compressed bytes, following the same steps as the other default readers.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Seldalia.Utilities;
using ProtoBuf;

namespace Seldalia.SharedResources;

public static class DefaultVatexReader {
  public static List<PackedVatexCode> Read() {
    using (var decompressedStream = new GZipStream(new MemoryStream(SharedResourceManager.Data.GetVatex().Bytes), CompressionMode.Decompress)) {
      using (var mem = new MemoryStream()) {
        decompressedStream.CopyTo(mem);
        // Seeking back to the start is needed because CopyTo leaves the position at the end.
        mem.Seek(0, SeekOrigin.Begin);
        return Serializer.Deserialize<List<PackedVatexCode>>(mem);
      }
    }
  }

  public static string GetHash() {
    return FileUtils.CalculateHash(SharedResourceManager.Data.GetVatex().Bytes);
  }
}

[ProtoContract]
public class PackedVatexCode {
  [ProtoMember(1)] public required string Code { get; set; }

  [ProtoMember(2)] public string? NameRo { get; set; }

  [ProtoMember(3)] public string? NameEn { get; set; }

  [ProtoMember(4)] public string? DescriptionRo { get; set; }

  [ProtoMember(5)] public string? DescriptionEn { get; set; }
}
