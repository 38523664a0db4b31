/*
 * Writes bytes to a new file in an extracted folder under the local application data Temp
 * directory and returns its full path. A lowercase GUID prefix keeps repeated writes of the same
 * file name from overwriting each other.
 */
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;

namespace Seldalia.InspectorApi.Services;

[Service]
public class WriteExtractedFile
{
    public async Task<string> Write(byte[] bytes, string fileName)
    {
        var guidPrefix = $"{Guid.NewGuid().ToString().ToLower()}__";
        var fileNameFull = guidPrefix + fileName;
        var userTempFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Temp",
            "in-dosar",
            "extracted"
        );
        Directory.CreateDirectory(userTempFolder);
        var combinedPath = Path.Combine(userTempFolder, fileNameFull);
        await File.WriteAllBytesAsync(combinedPath, bytes);
        return combinedPath;
    }
}
