/*
 * Manages the folders watched for file imports, which are stored in the database. Adding or
 * removing a folder saves the change and then resets the file watcher process. Watcher targets are
 * built from the stored normalized paths with nested folders dropped, so only outermost folders
 * are watched, each with its stored extension filter. Reconciliation walks those targets, compares
 * tracked files with files on disk, and queues one import job for files that are new or whose
 * last-write time changed.
 */
using Seldalia.InspectorApi.Background;
using Seldalia.InspectorApi.Data;
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace Seldalia.InspectorApi.Services;

[Service]
public class AddWatchedFolders
{
    private InspectorDbContext _db;
    private FileWatcherProcess _fileWatcherProcess;

    public AddWatchedFolders(InspectorDbContext db, FileWatcherProcess fileWatcherProcess)
    {
        _db = db;
        _fileWatcherProcess = fileWatcherProcess;
    }

    [UsedImplicitly]
    public class Payload
    {
        public required List<string> Paths { get; set; } = [];
        public required List<string> ExtensionFilter { get; set; } = [];
    }

    public async Task Add(Payload payload)
    {
        // Loading every stored normalized path into a set lets Add reject both folders already in
        // the database and duplicates within the same payload.
        var existing = await _db.WatchedFolders.Select(r => r.NormalizedPath).ToHashSetAsync();
        foreach (var path in payload.Paths)
        {
            // Paths are compared in normalized form, while the path as given is kept as
            // DisplayPath for listing.
            var normalizedPath = FileHelpers.GetNormalizedDirectory(path);
            if (existing.Add(normalizedPath))
            {
                _db.WatchedFolders.Add(new DbWatchedFolder()
                {
                    CreatedAt = DateTime.UtcNow,
                    DisplayPath = path,
                    NormalizedPath = normalizedPath,
                    ExtensionFilter = payload.ExtensionFilter
                });
            }
        }

        // The watchers are reset after the save, even when no new folder was added.
        await _db.SaveChangesAsync();
        await _fileWatcherProcess.ResetWatchers();
    }
}

[Service]
public class GetFileWatcherTargets
{
    private InspectorDbContext _db;

    public GetFileWatcherTargets(InspectorDbContext db) => _db = db;

    public async Task<List<WatcherTarget>> Get()
    {
        var dbWatched = await _db.WatchedFolders.AsNoTracking().ToListAsync();
        var watchedPaths = dbWatched.Select(r => r.NormalizedPath).ToHashSet();
        // Each remaining folder takes the extension filter of the first stored row with that path,
        // or the full allowed-extension list if that filter is null.
        return FilterNestedFolders(watchedPaths.ToList())
            .Select(r => new WatcherTarget()
            {
                Path = r,
                ExtensionFilter = dbWatched.Where(x => x.NormalizedPath == r).FirstOrDefault()?.ExtensionFilter
                                  ?? ImportHelpers.AllowedExtensions.ToList()
            })
            .ToList();
    }

    private List<string> FilterNestedFolders(List<string> folders)
    {
        // Removals go to a copy while the loops read the original list, so indices stay stable;
        // e.g. [C:\data, C:\data\in] leaves [C:\data].
        var filtered = new List<string>(folders);

        for (var i = 0; i < folders.Count; i++)
        {
            for (var j = 0; j < folders.Count; j++)
            {
                if (i != j && IsSubdirectory(folders[i], folders[j]))
                {
                    filtered.Remove(folders[i]);
                    // One enclosing folder is enough to drop this entry.
                    break;
                }
            }
        }

        return filtered;
    }

    private bool IsSubdirectory(string potentialSubDir, string potentialParentDir)
    {
        var parentDir = new DirectoryInfo(potentialParentDir);
        var dir = new DirectoryInfo(potentialSubDir);

        var potentialParent = FileHelpers.GetNormalizedDirectory(parentDir.FullName);
        // Walks up from the candidate's parent toward the root, comparing each ancestor
        // case-insensitively with the normalized parent, so a path is never its own subdirectory.
        while (dir.Parent != null)
        {
            if (FileHelpers.GetNormalizedDirectory(dir.Parent.FullName)
                .Equals(potentialParent, StringComparison.OrdinalIgnoreCase))
            {
                return true; // Found a subdirectory relationship
            }

            dir = dir.Parent;
        }

        return false;
    }
}

public class WatcherTarget
{
    public required string Path { get; set; }
    public required List<string> ExtensionFilter { get; set; }
};

[Service]
public class ListWatchedFolders
{
    private InspectorDbContext _db;

    public ListWatchedFolders(InspectorDbContext db) => _db = db;

    public async Task<List<WatchedFolder>> List() =>
        (await _db.WatchedFolders.ToListAsync()).Select(r => new WatchedFolder()
        {
            Path = r.DisplayPath,
            CreatedAt = r.CreatedAt,
            Id = r.Id,
            ExtensionFilter = r.ExtensionFilter
        }).ToList();
}

public class WatchedFolder
{
    public int Id { get; set; }
    public required string Path { get; set; }
    public required DateTime CreatedAt { get; set; }
    public required List<string> ExtensionFilter { get; set; }
};


[Service]
public class ReconcileWatchedFolders
{
    public class FileCandidate
    {
        public required string Path { get; set; }
        public DateTime? LastWrite { get; set; }
    }

    private InspectorDbContext _db;
    private GetFileWatcherTargets _getWatcherTargets;
    private QueueImportJob _queueImportJob;

    public ReconcileWatchedFolders(InspectorDbContext db, GetFileWatcherTargets getWatcherTargets,
        QueueImportJob queueImportJob)
    {
        _db = db;
        _getWatcherTargets = getWatcherTargets;
        _queueImportJob = queueImportJob;
    }

    public async Task Reconcile()
    {
        var watcherTargets = await _getWatcherTargets.Get();
        if (!watcherTargets.Any()) return;
        var filesMissing = new List<string>();
        var filesChanged = new List<string>();
        foreach (var target in watcherTargets)
        {
            // Only tracked rows with Depth 0 whose path begins with the target path are compared.
            var trackedFiles = await _db.TrackedFiles
                .Where(r => r.Depth == 0 && r.Path.StartsWith(target.Path))
                .Select(r => new FileCandidate() { Path = r.Path, LastWrite = r.LastWrite }).ToListAsync();

            // Both sides are keyed by canonical path, so the same file matches even if its stored
            // and on-disk paths are written differently.
            var trackedPaths = trackedFiles.Select(r => FileHelpers.GetCanonicalPath(r.Path)).ToHashSet();

            var allowedFilesOnDisk = ImportHelpers.GetTargets(new List<string>() { target.Path }, target.ExtensionFilter)
                .ToDictionary(r => FileHelpers.GetCanonicalPath(r));

            foreach (var trackedFile in trackedFiles)
            {
                if (allowedFilesOnDisk.ContainsKey(FileHelpers.GetCanonicalPath(trackedFile.Path)))
                {
                    var lastWrite = File.GetLastWriteTimeUtc(trackedFile.Path);
                    // A null stored LastWrite never equals a DateTime, so such files always count
                    // as changed.
                    if (lastWrite != trackedFile.LastWrite)
                    {
                        filesChanged.Add(trackedFile.Path);
                    }
                }
                else
                {
                    // Missing files are only counted in the log below; nothing is queued for them.
                    filesMissing.Add(trackedFile.Path);
                }
            }

            // Files on disk with no tracked row are new and are queued together with the changed
            // ones.
            var newFiles = allowedFilesOnDisk.Where(r => !trackedPaths.Contains(r.Key)).Select(r => r.Value).ToList();
            filesChanged.AddRange(newFiles);
        }

        Log.Information("Reconciling: {DeletedFilesCount} deleted, {ChangedFilesCount} changed", filesMissing.Count,
            filesChanged.Count);

        if (filesChanged.Count == 0) return;
        // All changed and new files from every target go into a single import job with a fresh
        // correlation id.
        await _queueImportJob.Queue(new QueueImportJob.Payload()
        {
            Paths = filesChanged, CorrelationId = Guid.NewGuid(), DirectoryExtensionFilter = []
        });
    }
}
