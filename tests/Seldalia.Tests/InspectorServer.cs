/*
 * Runs the built InspectorApi as a child dotnet process for the tests. The constructor picks a
 * temp home, creates its data folder and calls Start. Start points HOME and XDG_DATA_HOME at that
 * home, passes a free port plus any extra arguments, and blocks until the server prints its ready
 * line. Only then is Http created against that port. Get and Post wrap JSON calls on Http. Dispose
 * kills the process tree and removes the home directory.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;

namespace Seldalia.Tests;

/// <summary>
/// The built server started as the front end starts it, on a free loopback port, with its data folder
/// (LocalApplicationData) in a temp dir.
/// </summary>
public sealed class InspectorServer : IDisposable
{
    public string Home { get; }
    public string DataDir => Path.Combine(Home, "data", "in-dosar-data");
    public Process Process { get; private set; } = null!;
    public HttpClient Http { get; private set; } = null!;

    /// <summary>
    /// Extra variables are applied after the defaults in Start, so they can override HOME,
    /// XDG_DATA_HOME or the environment name.
    /// </summary>
    private readonly Dictionary<string, string> _environment;

    public InspectorServer(string? home = null, Dictionary<string, string>? environment = null, params string[] args)
    {
        Home = home ?? Directory.CreateTempSubdirectory("inspector-").FullName;
        _environment = environment ?? [];
        // LocalApplicationData is only given when the folder exists.
        Directory.CreateDirectory(Path.Combine(Home, "data"));
        Start(args);
    }

    public static int FreePort()
    {
        // Binding port 0 lets the OS choose a free loopback port. The listener is stopped so the
        // server can bind that port itself.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Start(params string[] args)
    {
        var port = FreePort();
        var info = new ProcessStartInfo("dotnet")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Seldalia.InspectorApi.dll"));
        // --apiPort always comes first, followed by the caller's arguments.
        foreach (var arg in new[] { "--apiPort", port.ToString() }.Concat(args))
            info.ArgumentList.Add(arg);
        info.Environment["HOME"] = Home;
        info.Environment["XDG_DATA_HOME"] = Path.Combine(Home, "data");
        info.Environment["ASPNETCORE_ENVIRONMENT"] = "Production";
        foreach (var (key, value) in _environment)
            info.Environment[key] = value;

        var ready = new TaskCompletionSource();
        Process = new Process { StartInfo = info };
        // The server counts as ready only when a stdout line starts with the ready marker. Other
        // output is ignored.
        Process.OutputDataReceived += (_, e) =>
        {
            if (e.Data?.StartsWith("[IPC]:SERVER_READY || PORT=") == true)
                ready.TrySetResult();
        };
        Process.Exited += (_, _) => ready.TrySetException(new Exception("Server exited before it was ready"));
        // Without EnableRaisingEvents the Exited handler never runs, and a server that dies early
        // would only show up after the 60-second wait.
        Process.EnableRaisingEvents = true;
        Process.Start();
        Process.BeginOutputReadLine();
        // stderr is read asynchronously with no handler, which drains it so the child cannot block
        // on a full pipe.
        Process.BeginErrorReadLine();
        if (!ready.Task.Wait(TimeSpan.FromSeconds(60)))
            throw new Exception("Server did not get ready in time");
        // Http is only assigned after the server is ready. Until then it is null.
        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/"), Timeout = TimeSpan.FromMinutes(2) };
    }

    public void Stop()
    {
        if (!Process.HasExited)
        {
            // Kill(true) also ends child processes, such as a renderer the server started.
            Process.Kill(true);
            Process.WaitForExit();
        }
    }

    /// <summary>
    /// GetFromJsonAsync throws on a non-success status, so Get needs no status check of its own.
    /// </summary>
    public async Task<T> Get<T>(string url) => (await Http.GetFromJsonAsync<T>(url))!;

    public async Task<T> Post<T>(string url, object? body)
    {
        var response = await Http.PostAsJsonAsync(url, body);
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<T>())!;
    }

    public void Dispose()
    {
        Stop();
        // An IOException while deleting the home directory is ignored, so Dispose still completes.
        try { Directory.Delete(Home, true); } catch (IOException) { }
    }
}
