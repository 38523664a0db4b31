using System.Diagnostics;
using System.Runtime.InteropServices;
using Serilog;

namespace Seldalia.Utilities;

/// <summary>
/// Provides helper methods for asynchronous tasks and parallel operations.
/// </summary>
public static class TaskUtils
{
    /// <summary>
    /// Asynchronously executes a body operation for each element in an enumerable data source with configurable parallelism.
    /// </summary>
    /// <param name="source">The enumerable data source.</param>
    /// <param name="parallelOptions">The options to configure the parallel execution.</param>
    /// <param name="body">The async body operation to execute for each element.</param>
    /// <returns>A <see cref="Task"/> producing the results in source order.</returns>
    public static Task<List<TResult>> ForEachAsync<TSource, TResult>(IEnumerable<TSource> source, ParallelOptions parallelOptions, Func<TSource, CancellationToken, ValueTask<TResult>> body)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(parallelOptions);
        ArgumentNullException.ThrowIfNull(body);

        List<TResult> results = [];
        // Capacity is only a hint; slots are created as results arrive.
        if (source.TryGetNonEnumeratedCount(out var count))
        {
            results.Capacity = count;
        }
        
        return Parallel.ForEachAsync(source.Select((x, i) => (x, i)), parallelOptions, async (entry, ct) =>
        {
            var (x, index) = entry;
            var result = await body(x, ct).ConfigureAwait(false);
            lock (results)
            {
                if (index >= results.Count)
                {
                    // Results can arrive out of order, so the list grows to cover the highest
                    // index and earlier slots hold defaults until they are filled.
                    CollectionsMarshal.SetCount(results, index + 1);
                }

                results[index] = result;
            }
        }).ContinueWith(t =>
        {
            var tcs = new TaskCompletionSource<List<TResult>>();

            switch (t.Status)
            {
                case TaskStatus.RanToCompletion:
                    lock (results)
                    {
                        // Copied under the lock so the caller gets a list no worker can still
                        // touch.
                        tcs.SetResult(results.ToList());
                    }

                    break;
                    
                case TaskStatus.Faulted:
                    // All inner exceptions are passed on, not the wrapping AggregateException.
                    tcs.SetException(t.Exception!.InnerExceptions);
                    break;
                    
                case TaskStatus.Canceled:
                    tcs.SetCanceled(new TaskCanceledException(t).CancellationToken);
                    break;
                    
                default:
                    throw new UnreachableException();
            }

            return tcs.Task;
        }, CancellationToken.None, TaskContinuationOptions.DenyChildAttach | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default).Unwrap();
    }

    /// <summary>
    /// Crutch for fire and forget tasks.
    ///
    /// <remarks>
    /// You really should only use Forget for scenarios when you don't care if the task completes, and don't care what order it completes in.
    /// Another way of using it is when your task is either a pure "side-effector" such as background logging onto stderr, 
    /// or "refreshing" (you don't care if there are multiple concurrent tasks that interact with the same resource or what their order is).
    /// </remarks>
    /// </summary>
    /// <param name="task">The task to forget about.</param>
    public static void Forget(this Task task)
    {
        // As long as we don't care what order the "refreshes" occur in, this is thread-safe and async-safe.
        // If we need more complex ordering logic it can move to a queue and a loop to handle the queuing.
        if (!task.IsCompleted || task.IsFaulted)
            _ = Bg(task);

        // Log them in case of exceptions on the resulting task.
        async Task Bg(Task task)
        {
            try
            {
                // Awaited only to observe failures, so faults are logged instead of going
                // unobserved.
                await task.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed Forget task");
            }
        }
    }
}
