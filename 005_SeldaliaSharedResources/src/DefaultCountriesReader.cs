/*
 * Turns the gzip-compressed, protobuf-encoded countries resource embedded in the assembly into a
 * list of PackedCountry records, and hashes the same raw bytes. Both methods fetch the bytes anew
 * through SharedResourceManager.Data.GetCountries, so each call reads the resource again and
 * nothing is kept between calls.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Seldalia.Utilities;
using ProtoBuf;

namespace Seldalia.SharedResources;

public static class DefaultCountriesReader {
  public static List<PackedCountry> Read() {
    using (var decompressedStream = new GZipStream(new MemoryStream(SharedResourceManager.Data.GetCountries().Bytes), CompressionMode.Decompress)) {
      using (var mem = new MemoryStream()) {
        decompressedStream.CopyTo(mem);
        // CopyTo leaves the position at the end; without rewinding, the deserializer would start
        // there and find no records.
        mem.Seek(0, SeekOrigin.Begin);
        return Serializer.Deserialize<List<PackedCountry>>(mem);
      }
    }
  }

  /// <summary>
  /// The hash covers the compressed bytes as embedded, not the decoded list.
  /// </summary>
  public static string GetHash() {
    return FileUtils.CalculateHash(SharedResourceManager.Data.GetCountries().Bytes);
  }
}

[ProtoContract]
public class PackedCountry {
  [ProtoMember(1)] public required string IsoCode { get; set; }
  [ProtoMember(2)] public required string RomanianShort { get; set; }
  [ProtoMember(3)] public required string RomanianLong { get; set; }
  [ProtoMember(4)] public required string EnglishShort { get; set; }
  [ProtoMember(5)] public required string EnglishLong { get; set; }
  [ProtoMember(6)] public required string NativeShort { get; set; }
  [ProtoMember(7)] public string[]? AlternativeNames { get; set; }
  [ProtoMember(8)] public decimal[]? VatQuotas { get; set; }
  [ProtoMember(9)] public bool IsEuMember { get; set; }
  [ProtoMember(10)] public bool IsIndependent { get; set; }
  [ProtoMember(11)] public bool IsDeveloped { get; set; }
  [ProtoMember(12)] public bool IsSmallIslandDeveloping { get; set; }
  [ProtoMember(13)] public bool IsLandlockedDeveloping { get; set; }
  [ProtoMember(14)] public bool IsLeastDeveloped { get; set; }
  [ProtoMember(15)] public required string Group { get; set; }
  [ProtoMember(16)] public int Order { get; set; }
}
