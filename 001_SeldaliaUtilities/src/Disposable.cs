/*
 * Wraps delegates as IDisposable or IAsyncDisposable so that a using block runs cleanup code on
 * exit. The combined types let one Dispose call run several wrappers in array order, skipping null
 * entries.
 */
namespace Seldalia.Utilities;

public class CombinedDisposableActions(params DisposableAction[] disposables) : IDisposable
{
    public void Dispose()
    {
        if (disposables is null) return;
        foreach (var x in disposables) x?.Dispose();
    }
}

public class CombinedAsyncDisposableActions(params AsyncDisposableAction[] disposables) : IAsyncDisposable
{
    public async ValueTask DisposeAsync()
    {
        if (disposables is null) return;
        // Each entry is awaited before the next one starts, so the cleanups run one after another.
        foreach (var x in disposables)
            if (x is not null)
                await x.DisposeAsync();
    }
}

public class DisposableAction(Action onDispose) : IDisposable
{
    public void Dispose()
    {
        // The action runs on every Dispose call, so disposing twice runs it twice.
        onDispose();
    }

    /// <summary>
    /// Wraps the same action in a Task-returning delegate that runs it synchronously, so it fits
    /// where an async disposable is expected.
    /// </summary>
    public AsyncDisposableAction ToAsync()
    {
        return new AsyncDisposableAction(() =>
        {
            onDispose();
#pragma warning disable CS1998
            return Task.CompletedTask;
#pragma warning restore CS1998
        });
    }
}

public class DisposableActionWithPayload<T>(T payload, Action onDispose) : IDisposable
{
    public T Payload { get; } = payload;

    public void Dispose()
    {
        onDispose();
    }

    public AsyncDisposableAction ToAsync()
    {
        return new AsyncDisposableAction(() =>
        {
            onDispose();
#pragma warning disable CS1998
            return Task.CompletedTask;
#pragma warning restore CS1998
        });
    }
}

public class AsyncDisposableAction(Func<Task> onDispose) : IAsyncDisposable
{
    public async ValueTask DisposeAsync()
    {
        await onDispose();
    }
}
