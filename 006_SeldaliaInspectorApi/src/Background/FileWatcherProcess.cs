/*
 * Watches configured folders and turns bursts of file-system events into import jobs. Watcher
 * callbacks push events into a shared bag. A one-second timer waits until no event in the bag is
 * newer than five seconds, then drains it. It keeps the latest event per canonical path whose
 * extension passes that watcher's filter, and queues an import for created or changed files. A
 * second timer logs each buffered event once. Folder reconciliation and watcher setup run in the
 * background at start, and ResetWatchers rebuilds every watcher from the current targets.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using Seldalia.InspectorApi.Services;
using Seldalia.InspectorResources;
using Seldalia.Utilities;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace Seldalia.InspectorApi.Background;

public class FileChangeEvent
{
    public required string FilePath { get; set; }
    public DateTime Timestamp { get; set; }
    public WatcherChangeTypes ChangeType { get; set; }
    // using since we can't set class inheritance, also required
    public required List<string> ExtensionFilter { get; set; }
}

public class FileWatcherProcess(IServiceProvider serviceProvider) : IHostedService
{
    /// <summary>
    /// Keyed by the target path string, so one path has at most one watcher.
    /// </summary>
    private readonly ConcurrentDictionary<string, AppFileSystemWatcher> _watchers = new();
    private readonly ConcurrentBag<FileChangeEvent> _processingEvents = new();
    /// <summary>
    /// Events already logged, compared by reference because FileChangeEvent does not override
    /// equality. It is emptied only when the bag is found empty.
    /// </summary>
    private readonly HashSet<FileChangeEvent> _loggedEvents = [];
    private Timer _processingTimer = null!;
    private Timer _loggingTimer = null!;

    public async Task StartAsync(CancellationToken stoppingToken)
    {
        var startTimestamp = Stopwatch.GetTimestamp();

        // Both tasks are fire-and-forget, so StartAsync returns before any folder is watched.
        TaskUtils.Forget(Task.Run(() => serviceProvider.ExecuteScopedAsync<ReconcileWatchedFolders>(async svc =>
        {
            await svc.Reconcile();
        }), stoppingToken));
        TaskUtils.Forget(Task.Run(SetupWatchers, stoppingToken));

        // Both timers fire at once and then every second, on thread-pool threads.
        _processingTimer = new Timer(ProcessEvents, null, TimeSpan.Zero, TimeSpan.FromSeconds(1));
        _loggingTimer = new Timer(LogEvents, null, TimeSpan.Zero, TimeSpan.FromSeconds(1));

        Log.Information("Started {Name} in {Elapsed}ms", nameof(FileWatcherProcess), (long)Stopwatch.GetElapsedTime(startTimestamp).TotalMilliseconds);
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        var startTimestamp = Stopwatch.GetTimestamp();

        // Dispose timers
        _processingTimer.Dispose();
        _loggingTimer.Dispose();

        // Stop watching folders, use blocking method on purpose
        DisposeAllWatchers();

        Log.Information("Stopped {Name} in {Elapsed}ms", nameof(FileWatcherProcess), (long)Stopwatch.GetElapsedTime(startTimestamp).TotalMilliseconds);
    }

    private async Task SetupWatchers()
    {
        // Stop watchers if they exist
        DisposeAllWatchers();

        var targets = await serviceProvider.ExecuteScopedAsync<GetFileWatcherTargets, List<WatcherTarget>>(async svc => await svc.Get());
        foreach (var target in targets)
        {
            try
            {
                var watcher = new AppFileSystemWatcher(target.Path)
                {
                    IncludeSubdirectories = true,
                    EnableRaisingEvents = true,
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite,
                    ExtensionFilter = target.ExtensionFilter,
                };

                watcher.Changed += OnFileChanged;
                watcher.Created += OnFileChanged;
                watcher.Deleted += OnFileChanged;
                watcher.Renamed += OnFileRenamed;

                // TryAdd refuses a duplicate path; the second watcher for the same path is then
                // disposed, so none is left running untracked.
                if (!_watchers.TryAdd(target.Path, watcher))
                {
                    watcher.Dispose();
                    continue;
                }
                Log.Information("Started watching folder: {Folder}", target.Path);
            }
            catch (Exception ex)
            {
                // A bad path is skipped, so the remaining targets are still watched.
                Log.Error(ex, "Failed to set up watcher for folder: {Folder}", target.Path);
            }
        }
    }

    public async Task ResetWatchers()
    {
        Log.Information("Watch folders configuration changed, resetting watchers...");
        await SetupWatchers();
    }

    private void DisposeAllWatchers()
    {
        foreach (var watcher in _watchers.Values)
        {
            // Events are disabled and handlers detached before disposal, so a late callback cannot
            // add to the bag.
            watcher.EnableRaisingEvents = false;
            watcher.Changed -= OnFileChanged;
            watcher.Created -= OnFileChanged;
            watcher.Deleted -= OnFileChanged;
            watcher.Renamed -= OnFileRenamed;
            watcher.Dispose();
        }

        _watchers.Clear();
    }

    private void OnFileChanged(object sender, FileSystemEventArgs e)
    {
        // Each watcher's extension filter is copied onto the event, because the bag mixes events
        // from every folder.
        _processingEvents.Add(new FileChangeEvent
        {
            FilePath = e.FullPath,
            Timestamp = DateTime.UtcNow,
            ChangeType = e.ChangeType,
            ExtensionFilter = ((AppFileSystemWatcher)sender).ExtensionFilter,
        });
    }

    /// <summary>
    /// A rename is split into a delete of the old path and a create of the new one. Renaming into a
    /// filtered extension is therefore queued, and renaming out of one is dropped.
    /// </summary>
    private void OnFileRenamed(object sender, RenamedEventArgs e)
    {
        _processingEvents.Add(new FileChangeEvent
        {
            FilePath = e.OldFullPath,
            Timestamp = DateTime.UtcNow,
            ChangeType = WatcherChangeTypes.Deleted,
            ExtensionFilter = ((AppFileSystemWatcher)sender).ExtensionFilter,
        });

        _processingEvents.Add(new FileChangeEvent
        {
            FilePath = e.FullPath,
            Timestamp = DateTime.UtcNow,
            ChangeType = WatcherChangeTypes.Created,
            ExtensionFilter = ((AppFileSystemWatcher)sender).ExtensionFilter,
        });
    }

    private async void ProcessEvents(object? state)
    {
        try
        {
            var now = DateTime.UtcNow;
            // For example, if the last event is stamped 12.0 s, ticks keep skipping until the one
            // at or after 17.0 s finds nothing newer than its cutoff.
            var cutoffTime = now.AddSeconds(-5);

            // Check for old events
            var allEvents = _processingEvents.ToList();
            if (allEvents.Count is not 0 && !allEvents.Any(x => x.Timestamp > cutoffTime))
            {
                // Events are old, so it means there has been no file changes; only the snapshot's events
                // are dropped, one that came in after it is put back for the next tick.
                var snapshot = allEvents.ToHashSet();
                var arrived = new List<FileChangeEvent>();
                // ConcurrentBag cannot remove specific items, so everything is taken out and
                // events outside the snapshot are put back.
                while (_processingEvents.TryTake(out var taken))
                {
                    if (!snapshot.Contains(taken)) arrived.Add(taken);
                }
                arrived.ForEach(_processingEvents.Add);

                // When one path has several events, the newest wins. Created then Changed then
                // Deleted ends as Deleted, so that file is counted in the log but not queued.
                var consolidatedEvents = allEvents
                    // Only filtered ones
                    .Where(r => r.ExtensionFilter.Contains(FileHelpers.GetCanonicalExtension(r.FilePath)))
                    .ToList()
                    // Ignore older ones
                    .GroupBy(e => FileHelpers.GetCanonicalPath(e.FilePath))
                    .ToDictionary(g => g.Key, g => g.OrderByDescending(e => e.Timestamp).First())
                    .Select(r => r.Value)
                    .ToList();

                // The queued paths are the raw paths from the chosen events, not the canonical
                // grouping keys.
                var changedFiles = consolidatedEvents.Where(r => r.ChangeType is WatcherChangeTypes.Changed or WatcherChangeTypes.Created).ToList();

                Log.Information("Processing {Count} files with changes", consolidatedEvents.Count);

                if (changedFiles.Any())
                {
                    TaskUtils.Forget(serviceProvider.ExecuteScopedAsync<QueueImportJob>(async svc =>
                    {
                        await svc.Queue(new QueueImportJob.Payload
                        {
                            Paths = changedFiles.Select(r => r.FilePath).ToList(),
                            CorrelationId = Guid.NewGuid(),
                            DirectoryExtensionFilter = [],
                        });
                    }));
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to process file events");
        }
    }

    private async void LogEvents(object? state)
    {
        try
        {
            // Reading the bag without taking from it means ProcessEvents still sees every event.
            var allEvents = _processingEvents.ToList();

            // Reset logging
            if (!allEvents.Any()) _loggedEvents.Clear();

            // Log all events not already logged
            foreach (var ev in allEvents)
            {
                if (_loggedEvents.Add(ev))
                {
                    Log.Information("File {EvChangeType}: {EvFilePath}", ev.ChangeType, ev.FilePath);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to log file events");
        }
    }
}

/// <summary>
/// A FileSystemWatcher that also carries the extension list its events are filtered by.
/// </summary>
public class AppFileSystemWatcher : FileSystemWatcher
{
    public AppFileSystemWatcher() : base()
    {
    }

    public AppFileSystemWatcher(string path) : base(path)
    {
    }

    public required List<string> ExtensionFilter { get; set; }
}
