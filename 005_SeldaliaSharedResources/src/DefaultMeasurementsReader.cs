/*
 * Decodes the embedded gzip-compressed, protobuf-encoded measurements resource into
 * PackedMeasurement records and hashes its raw compressed bytes, following the same steps as the
 * countries reader.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Seldalia.Utilities;
using ProtoBuf;

namespace Seldalia.SharedResources;

public static class DefaultMeasurementsReader {
  public static List<PackedMeasurement> Read() {
    using (var decompressedStream = new GZipStream(new MemoryStream(SharedResourceManager.Data.GetMeasurements().Bytes), CompressionMode.Decompress)) {
      using (var mem = new MemoryStream()) {
        decompressedStream.CopyTo(mem);
        // Rewinds the buffer filled by CopyTo so deserialization reads from the first byte.
        mem.Seek(0, SeekOrigin.Begin);
        return Serializer.Deserialize<List<PackedMeasurement>>(mem);
      }
    }
  }

  public static string GetHash() {
    return FileUtils.CalculateHash(SharedResourceManager.Data.GetMeasurements().Bytes);
  }
}

[ProtoContract]
public class PackedMeasurement {
  [ProtoMember(1)] public required string Code { get; set; }

  [ProtoMember(2)] public int Order { get; set; }

  [ProtoMember(3)] public string? NameTheirsEn { get; set; }

  [ProtoMember(4)] public string? NameTheirsRo { get; set; }

  [ProtoMember(5)] public string? NameOursEn { get; set; }

  [ProtoMember(6)] public string? NameOursRo { get; set; }

  [ProtoMember(7)] public string? AbbreviationRo { get; set; }

  [ProtoMember(8)] public string? AbbreviationEn { get; set; }
}
