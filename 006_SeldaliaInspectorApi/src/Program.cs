/*
 * Starts the local web API. It parses the arguments, configures logging from
 * ASPNETCORE_ENVIRONMENT, registers services, sets up the request pipeline and listens only on
 * 127.0.0.1. When the server has started, it reads the actual bound port and writes a fixed ready
 * line to standard output. Main returns 0 after a normal shutdown or after help/version output,
 * and 1 on argument errors or a fatal startup exception.
 */
using System.Diagnostics;
using CommandLine;
using Seldalia.InspectorApi.Config;
using Seldalia.Utilities;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Serilog;

namespace Seldalia.InspectorApi;

public class Program
{
    public static int Main(string[] args)
    {
        var startTs = Stopwatch.GetTimestamp();
        
        var result = Parser.Default.ParseArguments<AppArguments>(args);
        var options = result.Value;
        // Value is null when parsing fails or help/version was requested.
        if (options == null)
            return result.Errors.IsHelp() || result.Errors.IsVersion() ? 0 : 1;
        // Removes quotes that arrive around a path, so "\"C:\jre\"" becomes C:\jre.
        options.JasperDir = options.JasperDir?.Trim('"');
        options.JreDir = options.JreDir?.Trim('"');
        options.PdfRendererPath = options.PdfRendererPath?.Trim('"');
        
        var environment = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "Production";
        LoggingSetup.Configure(environment);

        try
        {
            var builder = WebApplication.CreateBuilder(args);

            builder.AddSharedServices(options);
            builder.AddBackgroundServices(options);

            builder.AddMyWebGenerator();
            builder.AddMyMvc();

            var app = builder.Build();
            // Database setup runs here, after Build and before any middleware handles requests.
            app.RunSharedSetup();

            // WebGenerator routes MUST come before UseRouting
            app.UseMyWebGenerator();

            app.UseRouting();
            
            // CORS has to sit between UseRouting and UseEndpoints to apply to the routed
            // controller endpoints.
            app.UseCors("AllowLocalhost");
            
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllerRoute(
                    name: "default",
                    pattern: "{controller}/{action=Index}/{id?}");
            });

            app.Lifetime.ApplicationStarted.Register(() =>
            {
                var addressFeature = app.Services.GetRequiredService<IServer>()
                    .Features.Get<IServerAddressesFeature>();
                Guard.NotNull(addressFeature);
                var port = int.Parse(
                    addressFeature.Addresses.First().Split(':').Last()
                );
                
                var elapsed = Stopwatch.GetElapsedTime(startTs).TotalMilliseconds;
                Log.Information("Signaling server ready on port {Port} after {Elapsed}ms", port, (long)elapsed);
                // Anything that reads standard output and matches this exact text will break if
                // the format changes.
                Console.WriteLine($"[IPC]:SERVER_READY || PORT={port}");
            });
            // A missing --apiPort becomes 0, so the OS picks a free port. Run blocks until the
            // host shuts down.
            app.Run($"http://127.0.0.1:{options.ApiPort.GetValueOrDefault()}");

            return 0;
        }
        catch (Exception ex) when (ex is not HostAbortedException)
        {
            Log.Fatal(ex, "Host terminated unexpectedly");
            return 1;
        }
        finally
        {
            Log.CloseAndFlush();
        }
    }
}
