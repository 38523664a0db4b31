/*
 * Shuts the application down once a given parent process has gone. Every five seconds it looks up
 * the parent id and calls StopApplication the first time that lookup fails. The constructor throws
 * when no parent id was supplied, so the service cannot be built without one.
 */
using System.Diagnostics;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Seldalia.InspectorApi.Background;

public class ParentMonitorProcess : BackgroundService
{
    private readonly IHostApplicationLifetime _appLifetime;
    private readonly ILogger<ParentMonitorProcess> _logger;
    private readonly int _parentProcessId;

    public ParentMonitorProcess(
        IHostApplicationLifetime appLifetime,
        ILogger<ParentMonitorProcess> logger,
        AppArguments options)
    {
        _appLifetime = appLifetime ?? throw new ArgumentNullException(nameof(appLifetime));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // A missing ParentPid is reported as an ArgumentNullException that names that property.
        _parentProcessId = options.ParentPid ?? throw new ArgumentNullException(nameof(options.ParentPid));
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            if (!IsProcessRunning(_parentProcessId))
            {
                _logger.LogWarning("Parent process (PID: {ParentPid}) is no longer running. Shutting down application",
                    _parentProcessId);

                _appLifetime.StopApplication();
                break;
            }

            // Cancelling the token ends this delay with an exception, which the host treats as a
            // normal stop.
            await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken);
        }
    }

    private static bool IsProcessRunning(int pid)
    {
        try
        {
            // GetProcessById throws ArgumentException when no process with that id is running. The
            // returned object is only a probe.
            Process.GetProcessById(pid);
            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }
}
