/*
 * Normalizes paths and turns them into short keys. Each path is lowercased and hashed with
 * XxHash64 into Base64, and several keys are joined with "|" into a composed key that can be split
 * again or expanded into its prefixes. The file also pulls 10-digit upload and download ids out of
 * names, and Brotli-compresses or decompresses stored bytes.
 */
using System.IO.Compression;
using Seldalia.InspectorApi.Data;
using System.IO.Hashing;
using System.Text;
using System.Text.RegularExpressions;

namespace Seldalia.InspectorApi;

public static partial class FileHelpers
{
    /// <summary>
    /// Returns a full path with exactly one trailing separator, lowercased on Windows only, where case
    /// does not matter (elsewhere it is the folder that gets watched). Roots are kept as they
    /// are. For example, "C:\Data\\" becomes "c:\data\" and "C:\" stays "c:\".
    /// </summary>
    public static string GetNormalizedDirectory(string path) {
        ArgumentNullException.ThrowIfNull(path);
        
        var normalized = OperatingSystem.IsWindows() ? Path.GetFullPath(path).ToLowerInvariant() : Path.GetFullPath(path);
        // Trims repeated trailing separators one at a time, but stops at a root, because trimming
        // "c:\" or "/" would change which folder it means.
        while (Path.EndsInDirectorySeparator(normalized) && Path.GetPathRoot(normalized) != normalized) {
            normalized = Path.TrimEndingDirectorySeparator(normalized);
        }
        if (!Path.EndsInDirectorySeparator(normalized)) {
            normalized = $"{normalized}{Path.DirectorySeparatorChar}";
        }

        return normalized;
    }

    /// <summary>
    /// Lowercases on every platform and does not resolve the path, so "Data\a.xml" and
    /// "C:\Data\a.xml" produce different keys.
    /// </summary>
    public static string GetCanonicalPath(this string path) {
        ArgumentNullException.ThrowIfNull(path);
        return path.ToLowerInvariant();
    }
    
    public static string GetCanonicalExtension(this string path) {
        return Path.GetExtension(GetCanonicalPath(path));
    }

    // Order matters!
    public static string ComposeKeyFromPaths(this List<string> paths) {
        ArgumentNullException.ThrowIfNull(paths);
        
        // Each path is lowercased and hashed in list order, so [a, b] and [b, a] give different
        // composed keys.
        return JoinKeys(paths.Select(r => GetCanonicalPath(r)).Select(r => CanonicalPathToKey(r)).ToList());
    }
    
    public static string PathToKey(this string path) {
        return CanonicalPathToKey(GetCanonicalPath(path));
    }
    
    public static string CanonicalPathToKey(string path) {
        // The 8-byte hash always becomes 12 Base64 characters ending in "=". The Base64 alphabet
        // has no "|", so keys can be joined and split on it without ambiguity.
        return Convert.ToBase64String(XxHash64.Hash(Encoding.UTF8.GetBytes(path)));
    }

    // Order matters!
    public static List<string> HierarchyKeysFromComposed(string composedKey) {
        var result = new List<string>();
        
        var parts = composedKey.Split("|").ToList();
        if (parts.Count == 0) {
            return [];
        }
        if (parts.Count == 1) {
            return [parts[0]];
        }

        string? current = null;
        foreach (var part in parts) {
            current = current == null ? part : $"{current}|{part}";
            result.Add(current);
        }

        return result;
    }
    
    // Order matters!
    public static List<string> SplitKey(string composedKey) {
        return composedKey.Split("|").ToList();
    }

    public static string JoinKeys(List<string> keys) {
        return string.Join("|", keys);
    }

    /// <summary>
    /// Matches a 10-digit id starting with 4 to 7 that follows a non-digit or the start of the
    /// string. It has no right boundary, so "x_51234567899" yields "5123456789", while
    /// "12345678901" yields no match.
    /// </summary>
    [GeneratedRegex(@"([\D]|^)(?<id>(4|5|6|7)\d{9})")]
    private static partial Regex UploadIdRegex();
    
    /// <summary>
    /// Same shape as the upload pattern, but the first digit is 3 to 6, so ids starting with 4, 5
    /// or 6 match both patterns.
    /// </summary>
    [GeneratedRegex(@"([\D]|^)(?<id>(3|4|5|6)\d{9})")]
    private static partial Regex DownloadIdRegex();
    
    public static string? GetParentFolderName(string path) {
        // Converting backslashes lets Windows-style paths split correctly on other systems. For
        // example, "a\b\c.xml" returns "b", and a bare "c.xml" returns null.
        path = path.Replace('\\', Path.DirectorySeparatorChar);
        
        var parentFolder = Path.GetDirectoryName(path);
        if (string.IsNullOrEmpty(parentFolder)) {
            return null;
        }
        
        return Path.GetFileName(parentFolder);
    }
    
    public static string? ExtractUploadId(string str) {
        var match = UploadIdRegex().Match(str);

        if (!match.Success)
            return null;

        return match.Groups["id"].Value;
    }
    
    public static string? ExtractDownloadId(string str) {
        var match = DownloadIdRegex().Match(str);

        if (!match.Success)
            return null;

        return match.Groups["id"].Value;
    }
    
    public static byte[] Compress(this byte[] bytes) {
        using var outputStream = new MemoryStream();
        // Quality 0 is Brotli's fastest setting. The compression stream must be disposed before
        // ToArray, because the final block is written on dispose and Flush alone does not end the
        // stream.
        using (var compressionStream = new BrotliStream(outputStream, new BrotliCompressionOptions() { Quality = 0 }))
        {
            compressionStream.Write(bytes);
            compressionStream.Flush();
        }
        return outputStream.ToArray();
    }

    /// <summary>
    /// Any format other than Raw is treated as Brotli-compressed and decompressed.
    /// </summary>
    public static byte[] GetRawBytes(byte[] bytes, StorageFormat format) {
        if (format == StorageFormat.Raw) {
            return bytes;
        }
        return Decompress(bytes);
    }

    public static byte[] Decompress(byte[] bytes) {
        using var inputStream = new MemoryStream(bytes);
        using var decompressionStream = new BrotliStream(inputStream, CompressionMode.Decompress);
        using var outputStream = new MemoryStream();
        
        decompressionStream.CopyTo(outputStream);
        return outputStream.ToArray();
    }
}
