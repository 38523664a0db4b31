/*
 * Extension methods that assemble the host in three steps. Program calls the two builder steps
 * before Build and RunSharedSetup after Build. They register the parsed options, shared
 * infrastructure, caching and background processes, then run database setup and switch Flurl to
 * Newtonsoft JSON.
 */
using System.Text;
using Seldalia.Utilities;
using Seldalia.InspectorApi.Background;
using Seldalia.InspectorApi.Config;
using Flurl.Http;
using Flurl.Http.Newtonsoft;
using Seldalia.WebGenerator;
using Microsoft.EntityFrameworkCore;
using ZiggyCreatures.Caching.Fusion;

namespace Seldalia.InspectorApi;

public static class SharedConfig
{
    public static WebApplicationBuilder AddSharedServices(this WebApplicationBuilder builder, AppArguments options) {
        // Registers the parsed options as a singleton so any service can inject AppArguments.
        builder.Services.AddSingleton(options);

        // Makes legacy code-page encodings available through Encoding.GetEncoding, which .NET does
        // not include by default.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        
        builder.AddTelemetry();
        builder.AddMyLogging();
        builder.AddDatabase();
        builder.AddAutoRegistration();
        
        builder.Services.AddFusionCache();
        
        return builder;
    }

    public static WebApplicationBuilder AddBackgroundServices(this WebApplicationBuilder builder, AppArguments options) {
        // The singleton plus factory registration makes the injected instance the same one the
        // host runs. AddHostedService<T> on its own would create a separate instance.
        builder.Services.AddSingleton<AnafReportingProcess>();
        builder.Services.AddHostedService(sp => sp.GetRequiredService<AnafReportingProcess>());
        
        builder.Services.AddSingleton<FileWatcherProcess>();
        builder.Services.AddHostedService(sp => sp.GetRequiredService<FileWatcherProcess>());
        
        // The parent monitor is added only when --parentPid was given.
        if (options.ParentPid.HasValue) {
            builder.Services.AddHostedService<ParentMonitorProcess>();
        }
        
        return builder;
    }

    public static WebApplication RunSharedSetup(this WebApplication app) {
        app.RunDatabaseSetup();

        FlurlHttp.Clients.UseNewtonsoft();
        
        return app;
    }
}
