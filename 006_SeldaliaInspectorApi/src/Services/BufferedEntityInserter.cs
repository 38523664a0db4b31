/*
 * Callers hand entity sets to AddAsync, which queues them in a bounded channel, and the background
 * loop that StartAsync launches drains that channel into batches and writes each batch through
 * cached INSERT commands built from the EF model. StartAsync has to run before anything else,
 * because it captures the model and preloads the thumbprints that NeedsCert checks. When a write
 * fails, the loop stores the exception, closes the channel and cancels the shared token source.
 * After that, AddAsync and CompleteAsync throw DatabaseWriteFailedException. CompleteAsync closes
 * the channel and waits until the loop has written every set still queued.
 */
using System.Data.Common;
using System.Diagnostics;
using System.Threading.Channels;
using Seldalia.InspectorApi.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Serilog;

namespace Seldalia.InspectorApi.Services;

/// <summary>
/// A bounded background writer on an open connection. Sets are batched and each batch is written in one
/// transaction, every entity into its table in the column formats EF uses for it.
/// </summary>
public class BufferedEntityInserter(DbConnection connection, BufferedEntityInserter.Settings settings, CancellationTokenSource cts)
{
    public class Settings
    {
        /// <summary>
        /// The inner loop stops reading sets once a batch reaches this count.
        /// </summary>
        public int MaxBatchSize { get; init; }
        /// <summary>
        /// This is the channel capacity. AddAsync waits while the channel holds this many unwritten
        /// sets.
        /// </summary>
        public int BufferSize { get; init; }
        /// <summary>
        /// This limit is counted from the moment a first set becomes readable, so it caps how long
        /// that set can wait for others to join its batch.
        /// </summary>
        public TimeSpan MaxWriteDelay { get; init; }
        /// <summary>
        /// The loop only checks this when the channel is momentarily empty. At or above this count
        /// it writes at once instead of waiting for MaxWriteDelay.
        /// </summary>
        public int MinBatchSize { get; init; }
    }

    /// <summary>
    /// Rows that repeat by nature: a unique key refusing one means it is already stored.
    /// </summary>
    private static readonly Type[] SkipDuplicates = [typeof(DbRegistryFileContent), typeof(DbRegistryPartyVariant),
        typeof(DbRegistryDiscoveredCert), typeof(DbStagingMessage)];

    private readonly Channel<BufferedEntitySet> _channel = Channel.CreateBounded<BufferedEntitySet>(settings.BufferSize);
    /// <summary>
    /// Holds one INSERT text and its parameter properties per entity CLR type, built on first use.
    /// </summary>
    private readonly Dictionary<Type, (string Sql, List<IProperty> Properties)> _commands = [];
    /// <summary>
    /// Thumbprints compare case-insensitively and the lock on this set guards every access to it.
    /// </summary>
    private readonly HashSet<string> _certs = new(StringComparer.OrdinalIgnoreCase);
    private IModel _model = null!;
    private Task _writer = Task.CompletedTask;
    /// <summary>
    /// Set by the write loop when a batch fails and checked by ThrowIfFailed.
    /// </summary>
    private Exception? _failure;

    public async Task StartAsync()
    {
        // The context exists only to obtain the EF model that GetCommand uses to map types to
        // tables and columns.
        using (var db = new InspectorDbContext(new DbContextOptionsBuilder<InspectorDbContext>().UseSqlite(connection).Options))
        {
            _model = db.Model;
        }

        await using (var cmd = connection.CreateCommand())
        {
            // Preloading the stored thumbprints makes NeedsCert return false for certificates that
            // are already in the table.
            cmd.CommandText = "SELECT thumbprint FROM registry_discovered_cert";
            await using var reader = await cmd.ExecuteReaderAsync();
            while (await reader.ReadAsync())
                _certs.Add(reader.GetString(0));
        }

        _writer = Task.Run(WriteLoop);
    }

    public async Task AddAsync(BufferedEntitySet set)
    {
        ThrowIfFailed();
        try
        {
            // Waits while the channel is full. After a write failure the token is cancelled, which
            // ends the wait.
            await _channel.Writer.WriteAsync(set, cts.Token);
        }
        catch (OperationCanceledException)
        {
            // When the cancellation came from a failed write, the caller sees
            // DatabaseWriteFailedException rather than a plain cancellation.
            ThrowIfFailed();
            throw;
        }
    }

    /// <summary>
    /// Writes what is still buffered and stops the writer.
    /// </summary>
    public async Task CompleteAsync()
    {
        // TryComplete does not throw when the loop has already closed the channel after a failure.
        _channel.Writer.TryComplete();
        // WaitToReadAsync keeps returning true for sets still queued after completion, so those
        // sets get written before the loop ends.
        await _writer;
        ThrowIfFailed();
    }

    /// <summary>
    /// True once for each certificate thumbprint that is not stored yet.
    /// </summary>
    public bool NeedsCert(string thumbprint)
    {
        lock (_certs)
        {
            // For example, "AB12" gives true and a later "ab12" gives false.
            return _certs.Add(thumbprint);
        }
    }

    private void ThrowIfFailed()
    {
        if (_failure != null)
            throw new DatabaseWriteFailedException(_failure);
    }

    private async Task WriteLoop()
    {
        var reader = _channel.Reader;
        var batch = new List<BufferedEntitySet>();
        try
        {
            while (await reader.WaitToReadAsync(cts.Token))
            {
                var started = Stopwatch.GetTimestamp();
                // Example: with MaxBatchSize 100, MinBatchSize 10, MaxWriteDelay 2 s and 3 sets
                // queued, the loop reads 3, finds the channel empty and waits up to the remaining
                // time. If 8 more arrive it reads them and then breaks at 11.
                while (batch.Count < settings.MaxBatchSize)
                {
                    if (reader.TryRead(out var set))
                    {
                        batch.Add(set);
                        continue;
                    }

                    var left = settings.MaxWriteDelay - Stopwatch.GetElapsedTime(started);
                    // WaitToRead returns false once the channel is completed and empty, so
                    // whatever is collected is written.
                    if (batch.Count >= settings.MinBatchSize || left <= TimeSpan.Zero || !await WaitToRead(reader, left))
                        break;
                }

                Write(batch);
                // On an exception the batch is not cleared, so the error log counts the sets of
                // the failed batch.
                batch.Clear();
            }
        }
        catch (OperationCanceledException)
        {
            Log.Information("Canceling BufferedEntityInserter");
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed writing a batch of {Count} entity sets", batch.Count);
            _failure = e;
            // Completing the channel and cancelling the token also releases AddAsync callers that
            // are blocked on a full channel.
            _channel.Writer.TryComplete();
            await cts.CancelAsync();
        }
    }

    /// <summary>
    /// Waits at most the given time for more sets; false when none can come any more.
    /// </summary>
    private async Task<bool> WaitToRead(ChannelReader<BufferedEntitySet> reader, TimeSpan wait)
    {
        using var delay = CancellationTokenSource.CreateLinkedTokenSource(cts.Token);
        delay.CancelAfter(wait);
        try
        {
            return await reader.WaitToReadAsync(delay.Token);
        }
        catch (OperationCanceledException) when (!cts.IsCancellationRequested)
        {
            // A timeout only of the delay token counts as "maybe more". The inner loop then finds
            // left <= 0 and breaks.
            return true;
        }
    }

    private void Write(List<BufferedEntitySet> batch)
    {
        // The whole batch shares one transaction. If any insert throws, Commit is skipped and
        // disposing the uncommitted transaction rolls the batch back.
        using var tran = connection.BeginTransaction();
        foreach (var entity in batch.SelectMany(r => r.Entities()))
        {
            var (sql, properties) = GetCommand(entity.GetType());
            using var cmd = connection.CreateCommand();
            cmd.Transaction = tran;
            cmd.CommandText = sql;
            for (var i = 0; i < properties.Count; i++)
            {
                var property = properties[i];
                var value = property.PropertyInfo!.GetValue(entity);
                // The EF type mapping applies any value converter configured on the property. The
                // names @p0, @p1, … match the VALUES list that GetCommand built.
                cmd.Parameters.Add(((RelationalTypeMapping)property.GetRelationalTypeMapping())
                    .CreateParameter(cmd, $"@p{i}", value, property.IsNullable));
            }

            cmd.ExecuteNonQuery();
        }

        tran.Commit();
    }

    private (string Sql, List<IProperty> Properties) GetCommand(Type type)
    {
        lock (_commands)
        {
            if (_commands.TryGetValue(type, out var command))
                return command;

            // An unmapped type throws here inside the writer, which makes it the stored failure.
            var entityType = _model.FindEntityType(type) ?? throw new InvalidOperationException($"{type.Name} is not mapped");
            // Keys the database generates are left out, so it fills them.
            var properties = entityType.GetProperties()
                .Where(p => p.PropertyInfo != null && p.ValueGenerated != ValueGenerated.OnAdd)
                .ToList();
            var columns = string.Join(", ", properties.Select(p => p.GetColumnName()));
            // Example: for properties Id (generated on add), Name and Size, the result is "INSERT
            // INTO t (name, size) VALUES (@p0, @p1)".
            var values = string.Join(", ", properties.Select((_, i) => $"@p{i}"));
            // IsAssignableFrom also gives subclasses of the listed types the SQLite "OR IGNORE"
            // form.
            var verb = SkipDuplicates.Any(t => t.IsAssignableFrom(type)) ? "INSERT OR IGNORE" : "INSERT";
            command = ($"{verb} INTO {entityType.GetTableName()} ({columns}) VALUES ({values})", properties);
            _commands[type] = command;
            return command;
        }
    }
}
