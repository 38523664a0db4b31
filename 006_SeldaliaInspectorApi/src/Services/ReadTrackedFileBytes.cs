/*
 * Returns the bytes and file name of a tracked file, which may sit directly on disk or inside
 * nested zip archives. Registry content is used first when the caller allows it. Otherwise a
 * depth-0 file is read straight from its path. A deeper file is reached by opening the root
 * archive on disk and descending entry by entry, with the ancestors found from the levels of the
 * file's composed key.
 */
using System.IO.Compression;
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Seldalia.WebGenerator;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class ReadTrackedFileBytes
{
    private readonly InspectorDbContext _db;
    private readonly ReadRegistryFileBytes _readRegistryFileBytes;

    public ReadTrackedFileBytes(InspectorDbContext db, ReadRegistryFileBytes readRegistryFileBytes)
    {
        this._db = db;
        this._readRegistryFileBytes = readRegistryFileBytes;
    }

    public async Task<FileWithContent> Read(long fileId, bool allowRegistry)
    {
        var file = await this._db.TrackedFiles.Where(r => r.Id == fileId).FirstOrDefaultAsync();
        Guard.NullEntity(file, fileId);
        if (allowRegistry)
        {
            var registryBytes = await this._readRegistryFileBytes.Read(file.Hash);
            if (registryBytes != null)
            {
                return FileWithContent.Create(registryBytes, Path.GetFileName(file.Path));
            }
        }
        
        if (file.Depth == 0)
        {
            var bytes = File.ReadAllBytes(file.Path);
            return FileWithContent.Create(bytes, Path.GetFileName(file.Path));
        }

        var pathList = FileHelpers.HierarchyKeysFromComposed(file.Key);
        // A nested file needs at least two key levels: the root archive's and its own.
        if (pathList.Count < 2)
        {
            throw new Exception($"Attempt to read nested file with pathlist cnt < 2");
        }

        // Ancestor keys are the key levels without the last; the root's Path is the archive on disk,
        // the other Path values and the file's own are the entry names to follow inside, in order.
        var ancestorKeys = pathList.Slice(0, pathList.Count - 1);
        var ancestors = await this._db.TrackedFiles.Where(r => ancestorKeys.Contains(r.Key)).ToListAsync();

        // Ancestors are put back in key order because the query returns them in no set order.
        // First throws if any ancestor record is missing.
        var ancestorTrackedPathsList = ancestorKeys.Select(x => ancestors.First(r => r.Key == x)).Select(r => r.Path)
            .ToList();
        using var fileStream = File.OpenRead(ancestorTrackedPathsList[0]);

        var dg = new DepthGuard(500);
        var result = ReadTrackedFileBytes.ReadFileFromNestedArchiveBytes(fileStream, [..ancestorTrackedPathsList.Skip(1), file.Path], dg);

        return FileWithContent.Create(result, Path.GetFileName(file.Path));
    }

    /// <summary>
    /// Opens the stream as a zip and finds the entry whose full name equals the first path. If that
    /// is the last path, it returns the entry's bytes; otherwise it recurses into the entry's
    /// stream with the remaining paths. For paths ["inner.zip", "doc.xml"], it opens inner.zip
    /// inside the root, then reads doc.xml from it. The same guard is entered once per level.
    /// </summary>
    internal static byte[] ReadFileFromNestedArchiveBytes(
        Stream stream, List<string> pathList, DepthGuard dg
    )
    {
        var current = pathList[0];
        using var _ = dg.Enter(current);
        using var archive = new ZipArchive(stream, ZipArchiveMode.Read);
        var entry = archive.Entries.Where(r => r.FullName == current)
            .FirstOrDefault();
        if (entry == null)
        {
            throw new Exception("Couldn't find archive entry w/ path " + current);
        }

        if (pathList.Count < 2)
        {
            return ZipUtils.ReadToBytes(entry);
        }

        using var entryStream = entry.Open();
        return ReadFileFromNestedArchiveBytes(entryStream, pathList.Slice(1, pathList.Count - 1), dg);
    }
}
