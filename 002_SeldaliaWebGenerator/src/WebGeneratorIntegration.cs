/*
 * Adds the generator's services and an HTTP endpoint that serves a generated package as JSON.
 * AddWebGenerator registers every component as scoped and sets default options: a shared import
 * path and a single package with the default id. The caller's callback runs after these defaults,
 * so it can override them. For example, assigning a new PackageDefinitions list drops the default
 * package. Each request to the mapped path creates its own scope, generates the requested package
 * and returns it together with the warnings gathered during that run.
 */
using Seldalia.Utilities;
using Seldalia.WebGenerator;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Seldalia.WebGenerator;

public static class WebGeneratorIntegration
{
    public static IServiceCollection AddWebGenerator(this IServiceCollection services, Action<WebGeneratorOptions>? configureOptions = null)
    {
        services.AddScoped<ApiInspector>();
        services.AddScoped<PackageEmitter>();
        services.AddScoped<TypeWalker>();
        services.AddScoped<WarningStore>();
        services.AddScoped<PackageBuilder>();
        services.AddScoped<PathFinderFactory>();
        services.AddScoped<ApiFilter>();
        services.AddScoped<ApiCollector>();
        services.AddScoped<ClientGenerator>();
        
        services.Configure<WebGeneratorOptions>(options =>
        {
            options.SharedPackageImportPath = "@seldalia/vendor.webgenerator";
            options.PackageDefinitions = [new PackageDefinition {
                PackageId = WebgenConstants.DefaultPackageId
            }];
            
            configureOptions?.Invoke(options);
        });
        
        return services;
    }
    
    public static WebApplication UseWebGenerator(this WebApplication app, string path)
    {
        // Only requests whose path equals the given path reach this branch. Run ends the pipeline
        // there.
        app.MapWhen(x => x.Request.Path == path, builder =>
        {
            builder.Run(async ctx =>
            {
                // A missing or blank packageId query value trims to an empty string, and the
                // default package id is used whenever NullIfWhitespace returns null.
                var packageId = StrUtils.NullIfWhitespace(ctx.Request.Query["packageId"].ToString().Trim()) ?? WebgenConstants.DefaultPackageId;
                // A fresh scope gives this request its own WarningStore. PathFinderFactory
                // receives that same instance, so the store read below holds only this run's
                // warnings.
                using var scope = ctx.RequestServices.CreateScope();
                var warningStore =  scope.ServiceProvider.GetRequiredService<WarningStore>();
                var emittedPackage = scope.ServiceProvider.GetRequiredService<ClientGenerator>().Generate(packageId);
                // Warnings are read after Generate, so they include everything added during
                // generation. The camel-case resolver turns property names such as Package and
                // Modules into "package" and "modules".
                var resultJson = JsonConvert.SerializeObject(new GenerateModulesResult {
                    Package = emittedPackage,
                    Warnings = warningStore.GetValues()
                }, new JsonSerializerSettings {
                    ContractResolver = new CamelCasePropertyNamesContractResolver(),
                });

                ctx.Response.ContentType = KnownMimeTypes.Json;
                await ctx.Response.WriteAsync(resultJson);
            });
        });
        
        return app;
    }
}

/// <summary>
/// The JSON body returned by the endpoint.
/// </summary>
public class GenerateModulesResult
{
    public List<string> Warnings { get; set; }
    public EmittedPackage Package { get; set; }
}
