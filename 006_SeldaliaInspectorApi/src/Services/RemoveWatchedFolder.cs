/*
 * Deletes a watched folder by id, saves, and then resets the file watchers; an unknown id returns
 * before any save or reset.
 */
using Seldalia.InspectorApi.Background;
using Seldalia.InspectorApi.Data;
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class RemoveWatchedFolder
{
    private InspectorDbContext _db;
    private FileWatcherProcess _fileWatcherProcess;

    public RemoveWatchedFolder(InspectorDbContext db, FileWatcherProcess fileWatcherProcess)
    {
        _db = db;
        _fileWatcherProcess = fileWatcherProcess;
    }

    [UsedImplicitly]
    public class Payload
    {
        public int Id { get; set; }
    }

    public async Task Remove(Payload payload)
    {
        var existing = await _db.WatchedFolders.Where(r => r.Id == payload.Id).FirstOrDefaultAsync();
        if (existing == null) return;
        _db.WatchedFolders.Remove(existing);
        await _db.SaveChangesAsync();
        // The reset comes after the save, so it runs with the folder already deleted from the
        // database.
        await _fileWatcherProcess.ResetWatchers();
    }
}
