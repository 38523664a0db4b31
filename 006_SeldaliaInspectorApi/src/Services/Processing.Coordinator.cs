/*
 * Imports a set of target paths into staging tables and then merges them into one group. Root
 * files are read concurrently: .xml files go into a bounded channel, and .zip archives are
 * expanded recursively, with each XML entry sent into the same channel. A fixed number of worker
 * tasks drain the channel, classify each XML, and build one BufferedEntitySet per file for the
 * BufferedEntityInserter. TrackerContext is the shared state for one run: the channel ends, the
 * store, the correlation id, the cancellation source and the wait counters. Each file's progress
 * state is written to ImporterProgressStore under a key built from its full chain of ancestor
 * paths.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json;
using System.Threading.Channels;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Seldalia.App.Catalogs;
using Seldalia.Envoice;
using Seldalia.InspectorApi.Data;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;
using Nito.AsyncEx;
using Serilog;
using System.IO.Compression;
using System.Threading;

namespace Seldalia.InspectorApi.Services;

[Service]
public class ImportFiles(
    IDbContextFactory<InspectorDbContext> dbFactory,
    ListMeasurements listMeasurements,
    ListVatexCodes listVatexCodes,
    ListCountries listCountries,
    ImporterProgressStore progressStore,
    SaveImportProgressStats saveImportProgressStats,
    AddWatchedFolders addWatchedFolders,
    IHostApplicationLifetime lifetime)
{
    /// <summary>
    /// Shared by every producer and worker task of one import run. The channel writer and reader
    /// are two ends of the same bounded channel, so ParserAdd blocks while WorkerBufferSize items
    /// are already waiting.
    /// </summary>
    public record TrackerContext(ChannelWriter<CandidateFile> Parser, ChannelReader<CandidateFile> Reader, BufferedEntityInserter Store, Guid CorrelationId, InvoiceBuilderCtxFactory InvoiceBuilderCtxFactory,
        ImporterProgressStore ProgressStore, CancellationTokenSource CancellationTokenSource)
    {
        /// <summary>
        /// Total time, in TimeSpan ticks, that callers spent blocked in ParserAdd. It is updated
        /// with Interlocked because up to five root tasks and all archive recursions write to it at
        /// the same time.
        /// </summary>
        public long WaitParserTicks = 0;
        /// <summary>
        /// Total time, in TimeSpan ticks, spent blocked in StoreAdd, which measures backpressure
        /// from the buffered inserter. It is summed across all tasks with Interlocked.
        /// </summary>
        public long WaitStoreTicks = 0;

        public async Task ParserAdd(CandidateFile file)
        {
            var t0 = Stopwatch.GetTimestamp();
            await Parser.WriteAsync(file);
            // GetElapsedTime returns a TimeSpan, so its Ticks are 100 ns units. RunFileProcessing
            // converts them back with TimeSpan.FromTicks.
            var delta = Stopwatch.GetElapsedTime(t0).Ticks;
            Interlocked.Add(ref WaitParserTicks, delta);
        }

        public async Task StoreAdd(BufferedEntitySet set)
        {
            var t0 = Stopwatch.GetTimestamp();
            await Store.AddAsync(set);
            var delta = Stopwatch.GetElapsedTime(t0).Ticks;
            Interlocked.Add(ref WaitStoreTicks, delta);
        }

        /// <summary>
        /// Attaches the error row to an existing set, so it is stored together with whatever
        /// staging file the set already holds. Both UnsupportedExtension and UnknownType map to the
        /// same ErrorUnknownType progress state.
        /// </summary>
        public void AddErrorToSet(BufferedEntitySet set, CandidateFile candidate, FileErrorType errorType)
        {
            set.StagingError = candidate.ToError(CorrelationId, errorType);
            ProgressStore.SetFileState(CorrelationId, candidate.GetKey(), errorType switch
            {
                FileErrorType.Generic => ImporterJobProgress.FileState.ErrorGeneric,
                FileErrorType.FailedExtraction => ImporterJobProgress.FileState.ErrorFailedExtraction,
                FileErrorType.FailedRead => ImporterJobProgress.FileState.ErrorFailedRead,
                FileErrorType.UnsupportedExtension => ImporterJobProgress.FileState.ErrorUnknownType,
                FileErrorType.UnknownType => ImporterJobProgress.FileState.ErrorUnknownType,
                FileErrorType.UnsupportedType => ImporterJobProgress.FileState.ErrorUnsupportedType,
                _ => ImporterJobProgress.FileState.ErrorGeneric
            });
        }

        /// <summary>
        /// Stores an error as a set of its own, for cases where there is no staging file to attach
        /// it to.
        /// </summary>
        public async Task AddError(CandidateFile candidate, FileErrorType errorType)
        {
            var set = new BufferedEntitySet();
            AddErrorToSet(set, candidate, errorType);
            await StoreAdd(set);
        }

        /// <summary>
        /// Runs a synchronous step and returns false instead of throwing when it fails. On failure
        /// the exception is logged and an error row of the given type is stored for the candidate.
        /// Callers use the result to skip the remaining steps for that file.
        /// </summary>
        public async Task<bool> RunWithErrorCapture(CandidateFile candidate, FileErrorType errorType, Action runner)
        {
            try
            {
                runner();
                return true;
            }
            catch (Exception e)
            {
                await ExceptionEater.Run(async () =>
                {
                    Log.Error(e, "Error while processing ({ErrorType}) {ParentPath} / {ChildPath}", errorType, candidate.Parent?.Path, candidate.Path);
                    await AddError(candidate, errorType);
                });
                return false;
            }
        }

        /// <summary>
        /// Async form of the step above, with the same contract. It is used for archive recursion
        /// and XML tracking, so an exception inside a nested archive stops only that archive.
        /// </summary>
        public async Task<bool> RunWithErrorCapture(CandidateFile candidate, FileErrorType errorType, Func<Task> runner)
        {
            try
            {
                await runner();
                return true;
            }
            catch (Exception e)
            {
                await ExceptionEater.Run(async () =>
                {
                    Log.Error(e, "Error while processing ({ErrorType}) {ParentPath} / {ChildPath}", errorType, candidate.Parent?.Path, candidate.Path);
                    await AddError(candidate, errorType);
                });
                return false;
            }
        }

        /// <summary>
        /// Used for root paths before a CandidateFile exists. On failure it only marks the path's
        /// progress state as ErrorGeneric and stores no error row.
        /// </summary>
        public async Task<bool> RunWithErrorLog(string path, FileErrorType errorType, Func<Task> runner)
        {
            try
            {
                await runner();
                return true;
            }
            catch (Exception e)
            {
                ExceptionEater.Run(() =>
                {
                    Log.Error(e, "Error while processing ({ErrorType}) {Path}", errorType, path);
                    ProgressStore.SetFileState(CorrelationId, path.PathToKey(), ImporterJobProgress.FileState.ErrorGeneric);
                });
                return false;
            }
        }
    }

    /// <summary>
    /// Path information without content. It is the type of Parent, so a child candidate does not
    /// keep its parent archive's bytes reachable.
    /// </summary>
    public class CandidateFileSummary
    {
        public required int Depth { get; init; }
        /// <summary>
        /// Paths of all enclosing archives, outermost first. It is empty for root files.
        /// </summary>
        public required List<string> AncestorPaths { get; init; } = [];
        public required string Path { get; init; }
        public required string CanonicalExtension { get; init; }
        public CandidateFileSummary? Parent { get; init; }
    }

    public class CandidateFile : CandidateFileSummary
    {
        /// <summary>
        /// Bytes, LastWrite and Hash are filled in step by step during processing. Any of them may
        /// still be null when an error is recorded.
        /// </summary>
        public byte[]? Bytes { get; set; }
        public DateTime? LastWrite { get; set; }
        public string? Hash { get; set; }

        /// <summary>
        /// Example: the root "D:/in/a.zip" gets depth 0 and no ancestors. Its entry "x/b.xml" gets
        /// depth 1 and AncestorPaths ["D:/in/a.zip"]. An entry "c.xml" inside "x/n.zip" gets depth
        /// 2 and AncestorPaths ["D:/in/a.zip", "x/n.zip"]. The extension is taken from the
        /// canonical path and lowercased, so ".XML" compares equal to ".xml".
        /// </summary>
        public static CandidateFile Build(string path, CandidateFile? parent)
        {
            var canonicalPath = path.GetCanonicalPath();
            var extension = System.IO.Path.GetExtension(canonicalPath).ToLower();
            List<string> paths = parent is null
                ? []
                : [..parent.AncestorPaths, parent.Path];
            
            return new() {
                Path = path,
                CanonicalExtension = extension,
                Parent = parent?.ToSummary(),
                AncestorPaths = paths,
                Depth = parent == null ? 0 : parent.Depth + 1
            };
        }

        public CandidateFileSummary ToSummary() => new() {
            CanonicalExtension = this.CanonicalExtension,
            Path = this.Path,
            Parent = this.Parent,
            Depth = this.Depth,
            AncestorPaths = this.AncestorPaths
        };
        public string GetKey() => FileHelpers.ComposeKeyFromPaths(GetPaths());
        /// <summary>
        /// The full chain from the outermost file down to this one. GetKey is built from it, so the
        /// same entry name inside two different archives gets two different keys.
        /// </summary>
        public List<string> GetPaths() => [..AncestorPaths, Path];

        /// <summary>
        /// Bytes and Hash must already be set, so this is called only after reading and hashing.
        /// RootKey is the key of the outermost file: the file's own key at depth 0, otherwise the
        /// key of AncestorPaths[0]. FileType starts as Unknown, and the caller overwrites it.
        /// </summary>
        public DbStagingFile ToDbFile(Guid cid)
        {
            Guard.NotNull(Bytes, nameof(Bytes));
            Guard.NotNull(Hash, nameof(Hash));
            var key = GetKey();
            var rootKey = AncestorPaths.Count == 0 ? key : AncestorPaths[0].PathToKey();
            return new() {
                CorrelationId = cid,
                Hash = Hash,
                Size = Bytes.Length,
                Path = this.Path,
                RootKey = rootKey,
                Key = key,
                FileType = FileType.Unknown,
                Depth = this.Depth,
                LastWriteTime = this.LastWrite,
                LastWriteDate = this.LastWrite.Map(r => r.ToRomanianTime().ToDateOnly())
            };
        }

        /// <summary>
        /// Unlike ToDbFile, this has no preconditions. Hash and Size stay null when the failure
        /// happened before hashing or reading. PathListJson keeps the whole ancestor chain, so an
        /// error can be traced back to the entry inside its archives.
        /// </summary>
        public DbStagingFileError ToError(Guid cid, FileErrorType errorType)
        {
            var path = AncestorPaths.Concat([Path]).ToList();
            var key = path.ComposeKeyFromPaths();
            var rootKey = AncestorPaths.Count == 0 ? key : AncestorPaths[0].PathToKey();

            return new() {
                Depth = Depth,
                Hash = Hash,
                Key = key,
                Path = Path,
                Size = Bytes?.Length,
                CorrelationId = cid,
                RootKey = rootKey,
                ErrorType = errorType,
                PathListJson = JsonSerializer.Serialize(path)
            };
        }
    }

    public class Payload
    {
        public Guid CorrelationId { get; init; }
        /// <summary>
        /// The root paths to import. Each one is read from disk and then processed as an .xml or
        /// .zip file.
        /// </summary>
        public required HashSet<string> Targets { get; init; }
        /// <summary>
        /// Extension filter that is passed on only to the watched-folder registration after a
        /// successful import.
        /// </summary>
        public required List<string> ExtensionFilter { get; set; }
        public required List<string> FoldersToWatch { get; set; } = [];
    }

    public class Settings
    {
        /// <summary>
        /// Batching settings for the inserter. Writes happen in batches of 200 to 500 entity sets,
        /// at most 150 ms apart, with up to 2000 sets buffered.
        /// </summary>
        public BufferedEntityInserter.Settings InserterSettings { get; init; } = new() {
            MaxBatchSize = 500,
            BufferSize = 2000,
            MaxWriteDelay = TimeSpan.FromMilliseconds(150),
            MinBatchSize = 200
        };

        /// <summary>
        /// Buffer size controls backpressure between the reader and the parser side.
        /// </summary>
        public int WorkerBufferSize { get; init; } = 100;

        /// <summary>
        /// Number of parallel parser workers pulling CandidateFiles from the channel.
        /// </summary>
        public int WorkerCount { get; init; } = 5;
    }

    public class Response
    {
        public long? GroupId { get; set; }
    }


    /// <summary>
    /// Queues the job and then waits for the shared progress-store mutex, so only one import runs
    /// at a time. The wait uses the job's own token, so cancelling a queued job abandons the wait.
    /// The linked source cancels the run when either the application stops or the job is cancelled.
    /// </summary>
    async public Task<Response> Import(Payload payload, Settings settings)
    {
        var job = progressStore.EnsureQueued(payload.CorrelationId);

        using var _ = await progressStore.Mutex.LockAsync(job.CancellationTokenSource.Token);

        progressStore.SetStarted(payload.CorrelationId);
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(
            lifetime.ApplicationStopping,
            job.CancellationTokenSource.Token);

        return await DoTrack(payload, settings, cts);
    }

    private async Task<Response> DoTrack(Payload payload, Settings settings, CancellationTokenSource cts)
    {
        // The context is created per call and disposed in the outer finally, after the connection
        // has been closed in the inner finally.
        var db = dbFactory.CreateDbContext();

        try
        {
            db.Database.OpenConnection();

            try
            {
                //Takes long by waiting for fsync, will disable while taking a small risk of data corruption.
                db.Database.ExecuteSqlRaw("PRAGMA synchronous=OFF;");

                // Loads the measurement, VATEX and country lookup dictionaries once per import.
                // Invoice conversion reuses them through the context factory.
                var invoiceBuilder = await Telemetry.Track("invoiceBuilder", async () =>
                {
                    var measurement = await listMeasurements.ListAsDict();
                    var vatexCodes = await listVatexCodes.ListAsDict();
                    var countries = await listCountries.ListAsDict();
                    return new InvoiceBuilderCtxFactory(measurement, vatexCodes, countries);
                });

                await Telemetry.Track("import", async () => await RunFileProcessing(db, invoiceBuilder, settings, payload.CorrelationId, payload.Targets, cts));

                // After cancellation, the run stops before merging and returns a response with a
                // null GroupId. Staged rows are left as they are, and the job is not marked
                // complete.
                if (cts.Token.IsCancellationRequested)
                    return new(); 

                var merger = new MergeStagedFiles(db);

                progressStore.SetMerging(payload.CorrelationId);

                // Merging runs only after RunFileProcessing has flushed the inserter, so it sees
                // every staged row of this correlation id.
                var groupId = await Telemetry.Track("merge",
                    async () => await merger.Merge(payload.CorrelationId, cts.Token));

                progressStore.SetComplete(payload.CorrelationId, groupId);

                await saveImportProgressStats.Save(payload.CorrelationId);

                // Folders are registered for watching only after the merge and the stats save have
                // succeeded.
                if (payload.FoldersToWatch.Any())
                    await addWatchedFolders.Add(new() {
                        Paths = payload.FoldersToWatch,
                        ExtensionFilter = payload.ExtensionFilter
                    });

                return new() {
                    GroupId = groupId
                };
            }
            catch (DatabaseWriteFailedException)
            {
                progressStore.SetFaulted(payload.CorrelationId);
                Log.Information("DB write failed. Canceling import");
                throw;
            }
            catch (OperationCanceledException)
            {
                progressStore.SetFaulted(payload.CorrelationId);
                Log.Information("Canceling import");
                throw;
            }
            catch (Exception e)
            {
                progressStore.SetFaulted(payload.CorrelationId);
                Log.Error(e, "Import failed");
                throw;
            }
            finally
            {
                Log.Information("Closing db connection");
                db.Database.CloseConnection();
            }
        }
        finally
        {
            db.Dispose();
        }
    }

    private async Task RunFileProcessing(InspectorDbContext db, InvoiceBuilderCtxFactory invoiceBuilder, Settings settings, Guid correlationId, HashSet<string> targets,
        CancellationTokenSource cts)
    {
        
        var connection = db.Database.GetDbConnection();
        // The inserter writes through the connection that DoTrack opened. It shares the run's
        // cancellation source.
        var store = new BufferedEntityInserter(connection, settings.InserterSettings, cts);

        // With FullMode Wait, producers block once WorkerBufferSize files are queued. This bounds
        // how many file byte arrays sit in memory at the same time.
        var channel = Channel.CreateBounded<CandidateFile>(new BoundedChannelOptions(settings.WorkerBufferSize) {
            FullMode = BoundedChannelFullMode.Wait
        });

        var ctx = new TrackerContext(channel.Writer, channel.Reader, store, correlationId, invoiceBuilder, progressStore, cts);

        // Workers start before any file is produced and block on the empty channel until the first
        // XML arrives.
        var readers = Enumerable
            .Range(1, settings.WorkerCount)
            .Select(_ => Task.Run(() => ReadEntries(ctx)))
            .ToArray();
        
        await store.StartAsync();

        // All root paths are marked Discovered up front, so progress shows the full set of roots
        // before any of them is read.
        var keys = targets.Select(r => r.PathToKey()).ToList();
        progressStore.SetFileStates(ctx.CorrelationId, keys, ImporterJobProgress.FileState.Discovered);

        // Parallel.ForEachAsync throws OperationCanceledException when the token is cancelled.
        // That exception propagates to DoTrack, where the job is marked faulted.
        await Parallel.ForEachAsync(
            targets,
            new ParallelOptions {
                MaxDegreeOfParallelism = 5, // Higher count has diminishing marginal returns, and becomes slower
                CancellationToken = cts.Token
            },
            async (item, _) =>
            {
                // A failure in a root is caught here, so the other roots keep going. That root
                // only gets an ErrorGeneric progress state.
                await ctx.RunWithErrorLog(item, FileErrorType.Generic, async () => await InspectRootFile(ctx, item));
            });
        
        // Signal to readers that no more files will be produced, so they can finish processing.
        channel.Writer.Complete();

        // The store must be completed only after every worker has finished, because workers keep
        // adding sets until the channel is drained. CompleteAsync then flushes the remaining
        // buffered sets.
        await Task.WhenAll(readers);
        await store.CompleteAsync();

        if (Activity.Current != null)
        {
            // Converts accumulated ticks to milliseconds. For example, 25,000,000 ticks give 2500
            // ms.
            var storeWait = (long) TimeSpan.FromTicks(ctx.WaitStoreTicks).TotalMilliseconds;
            Activity.Current.SetTag("store_total_wait_ms", storeWait);

            var parserWait = (long) TimeSpan.FromTicks(ctx.WaitParserTicks).TotalMilliseconds;
            Activity.Current.SetTag("parser_total_wait_ms", parserWait);

            var progressWait = (long) progressStore.GetElapsed().TotalMilliseconds;
            Activity.Current.SetTag("progress_total_wait_ms", progressWait);
        }
    }


    async Task InspectRootFile(TrackerContext ctx, string path)
    {
        var candidate = CandidateFile.Build(path, null);
        
        // Skips the file without recording anything once the run is cancelled.
        if (ctx.CancellationTokenSource.Token.IsCancellationRequested)
            return;
        
        // Files with an extension outside the allowed set are recorded as UnknownType and are
        // never read from disk.
        if (ImportHelpers.AllowedExtensions.Contains(candidate.CanonicalExtension) == false)
        {
            await ctx.AddError(candidate, FileErrorType.UnknownType);
            return;
        }

        // The whole file is loaded into memory here. If the read fails, a FailedRead error is
        // stored and the file goes no further.
        if (await ctx.RunWithErrorCapture(candidate, FileErrorType.FailedRead, () =>
            {
                candidate.Bytes = File.ReadAllBytes(candidate.Path);
                candidate.LastWrite = File.GetLastWriteTimeUtc(candidate.Path);
            }) == false)
            return;

        if (candidate.CanonicalExtension == ".xml")
        {
            await ctx.ParserAdd(candidate);
        }
        else if (candidate.CanonicalExtension == ".zip")
        {
            // Archive expansion is wrapped so that a corrupt zip records a Generic error for the
            // archive itself instead of failing the root task.
            await ctx.RunWithErrorCapture(candidate, FileErrorType.Generic, async () => await InspectArchive(ctx, candidate));
        }
        else
        {
            await ctx.AddError(candidate, FileErrorType.UnsupportedExtension);
        }
    }

    /// <summary>
    /// Hashes the archive and stores it as a GenericArchive staging file. It then walks the
    /// archive's entries and treats each one like a root file, recursing into nested .zip entries.
    /// Bytes must already be loaded, because the archive is opened from memory.
    /// </summary>
    async Task InspectArchive(TrackerContext ctx, CandidateFile candidate)
    {
        Guard.NotNull(candidate.Bytes, nameof(candidate.Bytes));
        
        if (ctx.CancellationTokenSource.IsCancellationRequested)
            return;

        candidate.Hash = FileUtils.CalculateSha256(candidate.Bytes);

        progressStore.SetFileState(ctx.CorrelationId, candidate.GetKey(), ImporterJobProgress.FileState.ProcessedArchive);
        
        var archiveStagingFile = candidate.ToDbFile(ctx.CorrelationId);
        archiveStagingFile.FileType = FileType.GenericArchive;
        await ctx.StoreAdd(new() {
            StagingFile = archiveStagingFile
        });

        
        using var ms = new MemoryStream(candidate.Bytes);
        using var archive = new ZipArchive(ms, ZipArchiveMode.Read);
        
        // Directory entries have an empty Name, so this filter keeps only real file entries.
        var entries = archive.Entries.Where(r => string.IsNullOrWhiteSpace(r.Name) == false).ToList();

        // The first pass only marks every entry as Discovered, so progress shows the archive's
        // full size before any entry is read. Candidates are rebuilt in the second pass.
        foreach (var entry in entries)
        {
            var entryCandidate = CandidateFile.Build(entry.FullName, candidate);
            progressStore.SetFileState(ctx.CorrelationId, entryCandidate.GetKey(), ImporterJobProgress.FileState.Discovered);
        }
        
        foreach (var entry in entries)
        {
            // Cancellation is checked per entry, so a large archive stops between entries.
            if (ctx.CancellationTokenSource.IsCancellationRequested)
                break;
            
            var entryCandidate = CandidateFile.Build(entry.FullName, candidate);

            if (ImportHelpers.AllowedExtensions.Contains(entryCandidate.CanonicalExtension) == false)
            {
                await ctx.AddError(entryCandidate, FileErrorType.UnknownType);
                continue;
            }

            var isRead = await ctx.RunWithErrorCapture(entryCandidate, FileErrorType.FailedRead, () =>
            {
                // Entry bytes are read from the in-memory archive. LastWrite comes from the zip
                // entry's timestamp, not from the file system.
                entryCandidate.Bytes = entry.ReadToBytes();
                entryCandidate.LastWrite = entry.LastWriteTime.UtcDateTime;
            });

            if (isRead == false)
                continue;

            if (entryCandidate.CanonicalExtension == ".xml")
            {
                await ctx.ParserAdd(entryCandidate);
            }
            else if (entryCandidate.CanonicalExtension != ".zip")
            {
                await ctx.AddError(entryCandidate, FileErrorType.UnsupportedExtension);
            }
            else
            {
                // Recurses into a nested archive, with depth and ancestors taken from
                // entryCandidate. A failure inside it is recorded against the nested archive, and
                // the outer loop continues.
                await ctx.RunWithErrorCapture(entryCandidate, FileErrorType.Generic, async () => await InspectArchive(ctx, entryCandidate));
            }
        }
        
    }

    /// <summary>
    /// Each worker pulls from the channel.
    /// </summary>
    async Task ReadEntries(TrackerContext ctx)
    {
        // When the channel has been completed and drained, ReadAllAsync ends normally.
        // Cancellation throws OperationCanceledException, which is logged and swallowed here, so
        // Task.WhenAll in RunFileProcessing does not fault because of it.
        try
        {
            await foreach (var item in ctx.Reader.ReadAllAsync(ctx.CancellationTokenSource.Token)) 
            {
                // One file's failure is recorded as a Generic error, and the worker moves on to
                // the next item.
                await ctx.RunWithErrorCapture(item, FileErrorType.Generic, async () => await TrackXmlFile(ctx, item));
            }
        }
        catch (OperationCanceledException)
        {
            Log.Information("Canceling ImportFiles.ReadEntries");
        }
    }
    

    /// <summary>
    /// Hashes the XML, detects its document type, and fills one entity set with the staging file
    /// plus the matching typed staging row. It also adds compressed content when needed and hands
    /// the set to the store.
    /// </summary>
    async Task TrackXmlFile(TrackerContext ctx, CandidateFile candidate)
    {
        Guard.NotNull(candidate.Bytes, nameof(candidate.Bytes));
        
        candidate.Hash = FileUtils.CalculateSha256(candidate.Bytes);

        var xmlInfo = ImportHelpers.ExtractXmlInfo(candidate);

        var addedFile = candidate.ToDbFile(ctx.CorrelationId);
        addedFile.FileType = xmlInfo.FileType;
        // UploadId is taken from the file name.
        addedFile.UploadId = FileHelpers.ExtractUploadId(Path.GetFileName(candidate.Path));

        // For a root file, DownloadId comes from its parent folder's name, and stays null when
        // there is none. For an archive entry, it comes from the path of the enclosing archive.
        if (candidate.Parent == null)
        {
            var parentPath = FileHelpers.GetParentFolderName(candidate.Path);
            addedFile.DownloadId = parentPath == null ? null : FileHelpers.ExtractDownloadId(parentPath);
        }
        else
        {
            addedFile.DownloadId = FileHelpers.ExtractDownloadId(candidate.Parent.Path);
        }

        var entitySet = new BufferedEntitySet {
            StagingFile = addedFile
        };

        var shouldStore = false;
        switch (xmlInfo.FileType)
        {
            // Each handler either adds its typed staging row or attaches a FailedExtraction error
            // to this same set. The content is stored in both cases.
            case FileType.UblInvoiceXml or FileType.UblCreditNoteXml:
            {
                HandleInvoice(ctx, entitySet, candidate, addedFile, xmlInfo);
                shouldStore = true;
                break;
            }
            case FileType.ReplyXml:
            {
                HandleReply(ctx, entitySet, candidate, addedFile, xmlInfo);
                shouldStore = true;
                break;
            }
            case FileType.NoticeXml:
            {
                HandleNotice(ctx, entitySet, candidate, addedFile, xmlInfo);
                shouldStore = true;
                break;
            }
            case FileType.SignatureXml:
            {
                HandleSignature(ctx, entitySet, candidate, addedFile, xmlInfo);
                shouldStore = true;
                break;
            }
            // CII invoices get a separate UnsupportedType error set, and their content is still
            // stored with the staging file.
            case FileType.CiiInvoiceXml:
            {
                await ctx.AddError(candidate, FileErrorType.UnsupportedType);
                shouldStore = true;
                break;
            }
            // For unrecognised XML, an UnknownType error is stored separately. This set keeps only
            // the staging file, with no content.
            default:
            {
                await ctx.AddError(candidate, FileErrorType.UnknownType);
                break;
            }
        }

        if (shouldStore)
        {
            // Content is compressed and tagged as Brotli0, and both the raw and the stored lengths
            // are kept. The reference name and timestamp come from the staging file.
            var compressed = candidate.Bytes.Compress();
            entitySet.FileContent = new() {
                Hash = candidate.Hash,
                Content = compressed,
                StorageFormat = StorageFormat.Brotli0,
                RawLength = candidate.Bytes.Length,
                StoreLength = compressed.Length,
                ReferenceFileName = Path.GetFileName(addedFile.Path),
                ReferenceLastModified = addedFile.LastWriteTime
            };
        }
        
        await ctx.StoreAdd(entitySet);
    }


    /// <summary>
    /// Converts the extracted invoice into staging rows: buyer and seller party variants, plus one
    /// staging invoice referencing them by hash. Any extraction error or missing invoice turns into
    /// a FailedExtraction error on the set instead.
    /// </summary>
    public void HandleInvoice(TrackerContext ctx, BufferedEntitySet entitySet, CandidateFile candidateFile, DbStagingFile stagingFile, XmlExtracted xmlInfo)
    {
        if (xmlInfo is not { ExtractionResult: { HasError: false, ExtractedInvoice: { } r } })
        {
            ctx.AddErrorToSet(entitySet, candidateFile, FileErrorType.FailedExtraction);
            return;
        }

        var (invoice, embeddedFiles) = r;

        // The context factory is built with an empty argument list for every invoice, from the
        // dictionaries loaded once in DoTrack.
        var stagingInvoice = Invoice.FromEbo(ctx.InvoiceBuilderCtxFactory.Build([]), invoice);
        var embeddedFilesDb = embeddedFiles.Select(InvoiceEmbeddedFile.FromEbo).ToList();

        var buyer = DbRegistryPartyVariant.FromEbo(stagingInvoice.Buyer);
        var seller = DbRegistryPartyVariant.FromEbo(stagingInvoice.Seller);

        entitySet.RegistryParties.Add(buyer);
        entitySet.RegistryParties.Add(seller);

        // A credit note with a positive document total gets its line, tax, document and payable
        // totals negated. For example, a credit note with DocumentTotal 100 is staged as -100.
        // Other documents keep their sign.
        var totalsSign = stagingInvoice.DocumentType is EboDocumentType.CreditNote or EboDocumentType.CreditNote && stagingInvoice.Totals.DocumentTotal > 0
            ? -1
            : 1;

        var stagedInvoice = new DbStagingInvoice {
            CorrelationId = ctx.CorrelationId,
            DocHash = stagingFile.Hash,
            CreatedAt = DateTime.UtcNow,
            DocumentId = stagingInvoice.DocumentId,
            IssueDate = stagingInvoice.IssueDate,
            DueDate = stagingInvoice.DueDate,
            VatSheetSelectionDate = stagingInvoice.TaxPointDate ?? invoice.Delivery?.DeliveryDate ?? invoice.IssueDate,
            DocumentType = stagingInvoice.DocumentType,
            DocumentCurrencyCode = stagingInvoice.DocumentCurrencyCode,
            LineCount = stagingInvoice.Lines.Count,

            LineTotal = totalsSign * (double) stagingInvoice.Totals.LineTotal,
            TaxTotal = totalsSign * (double) stagingInvoice.Totals.TaxTotal,
            DocumentTotal = totalsSign * (double) stagingInvoice.Totals.DocumentTotal,
            PayableAmount = totalsSign * (double) stagingInvoice.Totals.PayableAmount,
            PrepaidAmount = (double) stagingInvoice.Totals.PrepaidAmount,
            SellerHash = seller.Hash,
            BuyerHash = buyer.Hash,
            EmbeddedFilesJson = JsonSerializer.Serialize(embeddedFilesDb),
            EmbeddedFilesCount = embeddedFilesDb.Count,
            DownloadId = stagingFile.DownloadId,
            UploadId = stagingFile.UploadId,
            MessageType = MessageType.Invoice,
            UploadDate = stagingFile.LastWriteDate,
            UploadDateTime = stagingFile.LastWriteTime,
            FileFormat = xmlInfo.FileFormat,
        };

        entitySet.StagingInvoice = stagedInvoice;
        progressStore.SetFileState(ctx.CorrelationId, candidateFile.GetKey(), ImporterJobProgress.FileState.ProcessedInvoice);
    }

    /// <summary>
    /// Stages a reply that links to its target upload through TargetUploadId. If extraction failed,
    /// the set gets a FailedExtraction error instead.
    /// </summary>
    public void HandleReply(TrackerContext ctx, BufferedEntitySet entitySet, CandidateFile candidateFile, DbStagingFile stagingFile, XmlExtracted xmlInfo)
    {
        if (xmlInfo is not { ExtractionResult: { HasError: false, ExtractedReply: { } r } })
        {
            ctx.AddErrorToSet(entitySet, candidateFile, FileErrorType.FailedExtraction);
            return;
        }

        var stagingReply = new DbStagingReply {
            CorrelationId = ctx.CorrelationId,
            DocHash = stagingFile.Hash,
            CreatedAt = DateTime.UtcNow,
            ReplyBody = r.MessageBody,
            TargetUploadId = r.UploadId,
            DownloadId = stagingFile.DownloadId,
            UploadId = stagingFile.UploadId,
            MessageType = MessageType.Reply,
            UploadDate = stagingFile.LastWriteDate,
            UploadDateTime = stagingFile.LastWriteTime,
            FileFormat = xmlInfo.FileFormat,
        };

        entitySet.StagingReply = stagingReply;
        progressStore.SetFileState(ctx.CorrelationId, candidateFile.GetKey(), ImporterJobProgress.FileState.ProcessedReply);
    }

    /// <summary>
    /// Verifies a detached XML signature against the certificate embedded in its KeyInfo. It stages
    /// a signature row with the verification result and the referenced digest, and records the
    /// certificate only when the store reports that it needs it.
    /// </summary>
    public void HandleSignature(TrackerContext ctx, BufferedEntitySet entitySet, CandidateFile candidateFile, DbStagingFile stagingFile, XmlExtracted xmlInfo)
    {
        // Bytes are checked too, because the signature is verified by reparsing the raw file.
        if (xmlInfo is not { ExtractionResult: { HasError: false, ExtractedSignature: { } r } } || candidateFile.Bytes is null)
        {
            ctx.AddErrorToSet(entitySet, candidateFile, FileErrorType.FailedExtraction);
            return;
        }

        // The certificate is decoded from its base64 text in the XML KeyInfo X509Certificate
        // element.
        var certBytes = Convert.FromBase64String(r.XmlSigKeyInfo.XmlSigX509Data.X509Certificate);
        var cert = X509CertificateLoader.LoadCertificate(certBytes);
        using var ms = new MemoryStream(candidateFile.Bytes);

        var xmlDoc = new XmlDocument();
        // Whitespace is preserved because signature checking runs over the exact document content,
        // and normalising whitespace would change it.
        xmlDoc.PreserveWhitespace = true;
        xmlDoc.Load(ms);

        var signedXml = new SignedXml();
        signedXml.LoadXml(xmlDoc.DocumentElement!);
        // The result is stored as IsValidEnvelope and does not stop staging. A failed check still
        // produces a signature row.
        var isValidEnvelope = SignatureVerifier.CallCheckSignedInfo(signedXml, cert.GetRSAPublicKey());

        // The certificate entity is attached only when the store asks for this thumbprint, so a
        // certificate shared by many signatures is not added to every set.
        if (ctx.Store.NeedsCert(cert.Thumbprint))
            entitySet.DiscoveredCert = DbRegistryDiscoveredCert.FromCert(cert);

        var signature = new DbStagingSignature {
            Hash = stagingFile.Hash,
            CreatedAt = DateTime.UtcNow,
            DocHash = r.XmlSignedInfo.XmlSigReference.DigestValue, //NOTE: This is only a single reference
            CertThumb = cert.Thumbprint,
            IsValidEnvelope = isValidEnvelope,
            CorrelationId = ctx.CorrelationId
        };

        entitySet.StagingSignature = signature;
        progressStore.SetFileState(ctx.CorrelationId, candidateFile.GetKey(), ImporterJobProgress.FileState.ProcessedSignature);
    }
    
    /// <summary>
    /// Stages a notice with its uploader's fiscal id and key, the embedded upload id, and a short
    /// error summary. If extraction failed, the set gets a FailedExtraction error instead.
    /// </summary>
    public void HandleNotice(TrackerContext ctx, BufferedEntitySet entitySet, CandidateFile candidateFile, DbStagingFile stagingFile, XmlExtracted xmlInfo)
    {
        if (xmlInfo is not { ExtractionResult: { HasError: false, ExtractedNotice: { } r } })
        {
            ctx.AddErrorToSet(entitySet, candidateFile, FileErrorType.FailedExtraction);
            return;
        }

        // Only the first element of the key tuple returned by MakeKey is kept, and no second
        // argument is passed.
        var uploaderKey = InvoiceParty.MakeKey(r.UploaderFiscalId, null).Item1;
        // Only the first reported error is summarised, cut to 150 characters. It is null when
        // there are no errors.
        var errorSummary = r.Errors.FirstOrDefault()?.Message?.Truncate(150);

        var staging = new DbStagingNotice {
            CorrelationId = ctx.CorrelationId,
            DocHash = stagingFile.Hash,
            CreatedAt = DateTime.UtcNow,
            DownloadId = stagingFile.DownloadId,
            UploadId = stagingFile.UploadId,
            MessageType = MessageType.Notice,
            UploadDate = stagingFile.LastWriteDate,
            UploadDateTime = stagingFile.LastWriteTime,
            FileFormat = xmlInfo.FileFormat,
            EmbeddedUploaderFiscalId = r.UploaderFiscalId,
            EmbeddedUploadId = r.UploadId,
            UploaderKey = uploaderKey,
            ErrorSummary = errorSummary
        };

        entitySet.StagingNotice = staging;
        progressStore.SetFileState(ctx.CorrelationId, candidateFile.GetKey(), ImporterJobProgress.FileState.ProcessedNotice);
    }
}
