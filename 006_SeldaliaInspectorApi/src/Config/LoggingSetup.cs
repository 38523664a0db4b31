/*
 * Configure builds the global Serilog logger: it adds context and exception-data enrichment and
 * per-namespace minimum levels, then uses either caller-supplied sinks or a daily file plus a
 * console sink that depends on the environment. Configure must run before the host is built,
 * because UseSerilog() with no arguments in AddMyLogging hands the static Log.Logger to the host.
 * AddMyLogging also wraps MVC's automatic 400 response so that each model-validation failure is
 * logged before the normal response goes out.
 */
using System;
using System.Linq;
using Seldalia.Utilities;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Seldalia.InspectorApi.Config;

public static class LoggingSetup
{
	/// <param name="environment">For use with BaseOptions.Environment</param>
	public static void Configure(string environment, Func<LoggerConfiguration, LoggerConfiguration>? sinkOverride = null)
	{
		var loggerConfig = new LoggerConfiguration()
			.Enrich.FromLogContext()
			.Enrich.With(new DelegateEnricher((logEvent, pf) =>
			{
				// Only a LoggableException carries StructuredData. Each pair becomes a property
				// named prop_ plus its key, so key Path becomes prop_Path, and a property already
				// on the event wins over it.
				if (logEvent.Exception is not LoggableException lex)
					return;
				foreach (var (key, value) in lex.StructuredData)
				{
					logEvent.AddPropertyIfAbsent(pf.CreateProperty($"prop_{key}", value));
				}
			}))
			.MinimumLevel.Debug()
			.MinimumLevel.Override("ZiggyCreatures.Caching.Fusion", LogEventLevel.Warning)
			.MinimumLevel.Override("Microsoft", LogEventLevel.Information)
			.MinimumLevel.Override("Microsoft.EntityFrameworkCore", LogEventLevel.Warning)
			.MinimumLevel.Override("Microsoft.AspNetCore", LogEventLevel.Warning)
			.MinimumLevel.Override("System", LogEventLevel.Warning);
		
		// A supplied sinkOverride replaces both the file sink and the console sink and also skips
		// the Production level change below.
		if (sinkOverride != null)
		{
			loggerConfig = sinkOverride(loggerConfig); // for tests!
		}
		else
		{
			// Starts a new file each day and keeps the ten most recent files.
			loggerConfig = loggerConfig.WriteTo.File(AppFolders.LogPath("log.txt"), outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", rollingInterval: RollingInterval.Day, retainedFileCountLimit: 10);

			if (environment == "Production")
			{

				// Overriding the same namespace again replaces the earlier Warning level, so in
				// Production EF Core logs only errors.
				loggerConfig = loggerConfig.MinimumLevel.Override("Microsoft.EntityFrameworkCore", LogEventLevel.Error);
				loggerConfig = loggerConfig.WriteTo.Console(restrictedToMinimumLevel: LogEventLevel.Error, outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}");
			}
			else
			{
				// Verbose here lets the console show everything that the Debug minimum above lets
				// through.
				loggerConfig = loggerConfig.WriteTo.Console(restrictedToMinimumLevel: LogEventLevel.Verbose, outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}");
			}
		}
		Log.Logger = loggerConfig.CreateLogger();
	}

	public static WebApplicationBuilder AddMyLogging(this WebApplicationBuilder builder)
	{
		// To use Serilog for all logging, add serilog
		builder.Host.UseSerilog();

		builder.Services.PostConfigure<ApiBehaviorOptions>(options =>
		{
			// The framework's factory is captured in PostConfigure so it still builds the
			// response; the logging added below leaves that response unchanged.
			var builtInFactory = options.InvalidModelStateResponseFactory;

			options.InvalidModelStateResponseFactory = context =>
			{
				// Error messages from every field are joined into one line, so errors "A" and "B"
				// give "A | B".
				var errorResponse = string.Join(" | ", context.ModelState.Values.SelectMany(x => x.Errors).Select(x => x.ErrorMessage));
				var request = context.HttpContext.Request;
				var fullUrl = $"{Environment.NewLine}|{request.Method}| Full URL: {request.Path}{request.QueryString}";

				Log.Error($"Automatic Bad Request occurred.{Environment.NewLine}Error(s): {errorResponse}{fullUrl}");
				return builtInFactory(context);
			};
		});
		return builder;
	}
}

/// <summary>
/// Adapts a lambda to Serilog's ILogEventEnricher so Configure can write its enrichment inline; the
/// lambda runs for each event.
/// </summary>
internal class DelegateEnricher : ILogEventEnricher
{
	private Action<LogEvent, ILogEventPropertyFactory> enrich;

	public DelegateEnricher(Action<LogEvent, ILogEventPropertyFactory> enrich)
	{
		this.enrich = enrich;
	}

	public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
	{
		enrich(logEvent, propertyFactory);
	}
}
