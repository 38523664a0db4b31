/*
 * Registers and maps the web generator only in Development. Both methods check the same condition,
 * so the endpoint is never mapped without its services.
 */
using Seldalia.InspectorApi.Controllers;
using Seldalia.WebGenerator;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

namespace Seldalia.InspectorApi.Config;

public static class WebGeneratorSetup
{
	public static WebApplicationBuilder AddMyWebGenerator(this WebApplicationBuilder builder)
	{
		if (!builder.Environment.IsDevelopment()) return builder;

		builder.Services.AddWebGenerator(cfg => { cfg.RemovePathLeadingSlashes = true; });
		
		return builder;
	}

	public static WebApplication UseMyWebGenerator(this WebApplication app)
	{
		if (!app.Environment.IsDevelopment()) return app;

		// Generation is served at /webgen/generate-files.
		app.UseWebGenerator("/webgen/generate-files");
		
		return app;
	}
}
