/*
 * Starts Internal activities on one shared ActivitySource, named from the calling file and member
 * through compiler-filled caller attributes. The wrapper overloads forward those values and
 * dispose the activity when the call returns or throws. StartActivity returns null when nothing
 * listens, and disposing null in a using is allowed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Seldalia.InspectorApi;

public static class Telemetry
{
    public static readonly ActivitySource ActivitySource = new("Seldalia.InspectorApi");

    /// <summary>
    /// For example, a call from Read in ReadGenericFile.cs with name "pdf" gives
    /// "ReadGenericFile.Read: pdf". A blank name leaves only "ReadGenericFile.Read".
    /// </summary>
    public static Activity? Track(string name = "", [CallerMemberName] string method = "", [CallerFilePath] string path = "")
    {
        var fileName = Path.GetFileNameWithoutExtension(path);
        var traceName = $"{fileName}.{method}";
        if (!string.IsNullOrWhiteSpace(name))
        {
            traceName += $": {name}";
        }

        return ActivitySource.StartActivity(traceName, ActivityKind.Internal);
    }

    public static T Track<T>(string message, Func<T> call, [CallerMemberName] string method = "", [CallerFilePath] string path = "")
    {
        // method and path are passed on explicitly so that the activity is named after the
        // wrapper's caller, not after this wrapper.
        using var _ = Track(message, method, path);
        return call();
    }

    public async static Task<T> Track<T>(string message, Func<Task<T>> call, [CallerMemberName] string method = "", [CallerFilePath] string path = "")
    {
        // The call is awaited inside the using, so the activity covers the whole asynchronous
        // work.
        using var _ = Track(message, method, path);
        return await call();
    }

    public static void Track(string message, Action call, [CallerMemberName] string method = "", [CallerFilePath] string path = "")
    {
        using var _ = Track(message, method, path);
        call();
    }

    public async static Task Track(string message, Func<Task> call, [CallerMemberName] string method = "", [CallerFilePath] string path = "")
    {
        using var _ = Track(message, method, path);
        await call();
    }
}
