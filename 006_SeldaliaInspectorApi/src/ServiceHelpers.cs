/*
 * Extension methods that create a DI scope, resolve one or two required services from it, run the
 * callback and dispose the scope when it returns. The services and anything they own are disposed
 * with the scope, so the callback must not keep them. GetRequiredService throws when a type is not
 * registered.
 */
using System;
using System.Threading.Tasks;

using Seldalia.Envoice;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Seldalia.InspectorApi;

public static class ServiceHelpers
{

    public static void ExecuteScoped<T>(this IServiceProvider serviceProvider, Action<T> action)
    {
        using var scope = serviceProvider.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<T>();
        action(service);
    }

    public static TResult ExecuteScoped<T, TResult>(this IServiceProvider serviceProvider, Func<T, TResult> func)
    {
        using var scope = serviceProvider.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<T>();
        return func(service);
    }

    /// <summary>
    /// The callback's task is awaited inside the method so that the scope stays alive until the
    /// task completes. Returning the task directly would dispose the scope while work was still
    /// running.
    /// </summary>
    public static async Task ExecuteScopedAsync<T>(this IServiceProvider serviceProvider, Func<T, Task> action)
    {
        using var scope = serviceProvider.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<T>();
        await action(service);
    }

    public static async Task<TResult> ExecuteScopedAsync<T, TResult>(this IServiceProvider serviceProvider, Func<T, Task<TResult>> func)
    {
        using var scope = serviceProvider.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<T>();
        return await func(service);
    }

    /// <summary>
    /// Both services come from the same scope, so a scoped registration such as the DbContext is
    /// the same instance in each.
    /// </summary>
    public static void ExecuteScoped<T1, T2>(this IServiceProvider serviceProvider, Action<T1, T2> action)
    {
        using var scope = serviceProvider.CreateScope();
        var service1 = scope.ServiceProvider.GetRequiredService<T1>();
        var service2 = scope.ServiceProvider.GetRequiredService<T2>();
        action(service1, service2);
    }

    public static TResult ExecuteScoped<T1, T2, TResult>(this IServiceProvider serviceProvider, Func<T1, T2, TResult> func)
    {
        using var scope = serviceProvider.CreateScope();
        var service1 = scope.ServiceProvider.GetRequiredService<T1>();
        var service2 = scope.ServiceProvider.GetRequiredService<T2>();
        return func(service1, service2);
    }

}
