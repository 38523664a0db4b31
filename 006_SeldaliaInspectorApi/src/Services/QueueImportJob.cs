/*
 * Starts file imports. Queue resolves the paths into targets, waits briefly for the importer
 * mutex, registers the job and starts the import without awaiting it. RunImmediate takes no lock
 * and awaits the import itself. Both run the import in a fresh service scope through RunScoped.
 */
using Seldalia.Utilities;
namespace Seldalia.InspectorApi.Services;

[Service]
public class QueueImportJob(
  ImporterProgressStore importerProgressStore,
  AddWatchedFolders addWatchedFolders,
  IServiceProvider serviceProvider)
{

  public async Task<Response> Queue(Payload payload)
  {
    var targets = ImportHelpers.GetTargets(payload.Paths, payload.DirectoryExtensionFilter);
    // Only paths that are existing directories can become watched folders.
    var dirs = payload.Paths.Where(r => Directory.Exists(r)).ToList();
    if (!targets.Any())
    {
      // With no files found, the directories can still be added to the watch list when requested.
      if (payload.AddToWatched && dirs.Any()) await addWatchedFolders.Add(new AddWatchedFolders.Payload { Paths = dirs, ExtensionFilter = payload.DirectoryExtensionFilter });
      return new Response { Type = ResponseType.NoFiles, CorrelationId = payload.CorrelationId };
    }

    // The importer lock is awaited for at most 10 seconds before giving up.
    var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
    try
    {
      // Registering the job and starting it happen under the lock, so two queue calls cannot
      // interleave those steps.
      using (await importerProgressStore.Mutex.LockAsync(cts.Token))
      {
        importerProgressStore.EnsureQueued(payload.CorrelationId);
        // The import task is not awaited here, so the response returns while the import may still
        // be running.
        TaskUtils.Forget(RunScoped(new ImportFiles.Payload
        {
          Targets = targets,
          CorrelationId = payload.CorrelationId,
          FoldersToWatch = payload.AddToWatched ? dirs : [],
          ExtensionFilter = payload.DirectoryExtensionFilter
        }, new ImportFiles.Settings()));
      }
    }
    catch (TaskCanceledException)
    {
      // A lock wait that times out ends up here, telling the caller the importer is busy.
      return new Response { Type = ResponseType.ImporterBusy, CorrelationId = payload.CorrelationId };
    }


    return new Response { Type = ResponseType.Started, CorrelationId = payload.CorrelationId };
  }

  /// <summary>
  /// Doesn't queue but awaits the import
  /// </summary>
  public async Task<Response> RunImmediate(Payload payload, ImportFiles.Settings settings)
  {
    // This path waits for nothing and returns only after the import finishes.
    var targets = ImportHelpers.GetTargets(payload.Paths, payload.DirectoryExtensionFilter);
    var dirs = payload.Paths.Where(r => Directory.Exists(r)).ToList();
    if (!targets.Any())
    {
      return new Response { Type = ResponseType.NoFiles, CorrelationId = payload.CorrelationId };
    }

    importerProgressStore.EnsureQueued(payload.CorrelationId);
    // Every existing directory is passed as a folder to watch, whatever AddToWatched says.
    await RunScoped(new ImportFiles.Payload
    {
      Targets = targets,
      CorrelationId = payload.CorrelationId,
      ExtensionFilter = payload.DirectoryExtensionFilter,
      FoldersToWatch = dirs
    }, settings);
    // Started is returned even though the import has already finished by this point.
    return new Response { Type = ResponseType.Started, CorrelationId = payload.CorrelationId };
  }

  private async Task RunScoped(ImportFiles.Payload payload, ImportFiles.Settings settings)
  {
    // A new scope gives ImportFiles and its scoped dependencies their own lifetime, ending when
    // the import ends rather than with the caller's scope.
    using var scope = serviceProvider.CreateScope();
    var importFiles = scope.ServiceProvider.GetRequiredService<ImportFiles>();
    await importFiles.Import(payload, settings);
  }


  public class Payload()
  {
    public Guid CorrelationId { get; set; }
    public required List<string> Paths { get; set; }
    public List<string> DirectoryExtensionFilter { get; set; } = [];
    /// <summary>
    /// AddToWatched only affects Queue, both in the no-files branch and in the folders handed to
    /// the import.
    /// </summary>
    public bool AddToWatched { get; set; }
  }

  public class Response()
  {
    public required Guid CorrelationId { get; set; }
    public required ResponseType Type { get; set; }
  }
  public enum ResponseType
  {
    Started,
    ImporterBusy,
    NoFiles
  }
}
