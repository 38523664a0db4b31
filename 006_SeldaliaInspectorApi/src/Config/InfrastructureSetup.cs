/*
 * Extension methods that register MVC controllers, a loopback-only CORS policy, attribute-driven
 * service registration and OpenTelemetry tracing; each returns the builder so the calls chain.
 */
using System;
using System.Diagnostics;
using Seldalia.Utilities;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using OpenTelemetry.Trace;

namespace Seldalia.InspectorApi.Config;

/// <summary>
/// Extensions for configuring core app infrastructure
/// </summary>
public static class InfrastructureSetup
{
	public static WebApplicationBuilder AddMyMvc(this WebApplicationBuilder builder)
	{
		builder.Services.AddControllersWithViews();


		builder.Services.AddCors(options =>
		{
			// This only defines the named policy; it takes effect where "AllowLocalhost" is
			// referenced. An origin passes when its host is loopback, on any port, and browsers
			// may cache the preflight answer for two hours.
			options.AddPolicy(name: "AllowLocalhost", cfg =>
			{
				cfg.AllowAnyMethod()
					.AllowAnyHeader()
					.SetIsOriginAllowed(x => new Uri(x).IsLoopback)
					.SetPreflightMaxAge(TimeSpan.FromHours(2));
			});
		});

		return builder;
	}

	public static WebApplicationBuilder AddAutoRegistration(this WebApplicationBuilder builder)
	{
		builder.Services.RegisterByAttribute<Service>();

		return builder;
	}

	public static WebApplicationBuilder AddTelemetry(this WebApplicationBuilder builder)
	{
		Activity.DefaultIdFormat = ActivityIdFormat.W3C;

		builder.Services.AddOpenTelemetry()
			.WithTracing(cfg =>
			{
				// EF Core spans shorter than 250 microseconds are dropped, and spans that are kept
				// carry their SQL text.
				cfg.AddDurationFilter(TimeSpan.FromMicroseconds(250))
					.AddEntityFrameworkCoreInstrumentation(ef =>
					{
						ef.SetDbStatementForText = true;
					});
			});
		return builder;
	}
}
