/*
 * Runs the TypeScript client generator over small sample controllers in this assembly and checks
 * fragments of the emitted modules. The types are split over two packages: core defines Stamp, and
 * app depends on core under the import path @x/core and holds two controllers that share the
 * Shared type.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.Extensions.DependencyInjection;
using Seldalia.WebGenerator;

namespace Seldalia.Tests.WebgenSample;

public class Stamp { public DateTime At { get; set; } }
public class Shared
{
    public Stamp Stamp { get; set; } = new();
    public List<int?> Marks { get; set; } = [];
    /// <summary>
    /// A read-only dictionary interface, expected as a Record in types.ts.
    /// </summary>
    public IReadOnlyDictionary<string, long> Totals { get; set; } = new Dictionary<string, long>();
}

[ApiController, Route("core"), EndpointPackage("core")]
public class CoreController : ControllerBase
{
    [HttpGet("stamp")] public Stamp GetStamp() => new();
}

[ApiController, Route("a"), EndpointPackage("app")]
public class AController : ControllerBase
{
    [HttpGet("get")] public Shared Get([FromQuery] int Id) => new();
    [HttpPost("put")] public void Put([FromBody] Shared Body) { }
    /// <summary>
    /// UrlOnly with a route parameter makes the generator skip this action with a warning.
    /// </summary>
    [HttpGet("download/{id}"), EndpointType(EndpointType.UrlOnly)] public IActionResult Download(int id) => Ok();
}

[ApiController, Route("b"), EndpointPackage("app")]
public class BController : ControllerBase
{
    [HttpGet("get")] public Shared Get() => new();
}

/// <summary>
/// The generator run on the sample controllers above: package "app" depends on "core", which defines Stamp.
/// </summary>
public class WebGeneratorTests
{
    /// <summary>
    /// Lazy runs the generator once for all theory cases. The warnings are joined into an extra
    /// entry keyed "warnings", so the theory checks them like a module.
    /// </summary>
    private static readonly Lazy<Dictionary<string, string>> Generated = new(() =>
    {
        var services = new ServiceCollection().AddLogging();
        // Adding this assembly as an application part lets MVC discover the sample controllers.
        services.AddControllers().ConfigureApplicationPartManager(m => m.ApplicationParts.Add(new AssemblyPart(typeof(Stamp).Assembly)));
        services.AddWebGenerator(o => o.PackageDefinitions =
            [new() { PackageId = "core" }, new() { PackageId = "app", Dependencies = [new() { PackageId = "core", ImportPath = "@x/core" }] }]);
        using var scope = services.BuildServiceProvider().CreateScope();
        var modules = scope.ServiceProvider.GetRequiredService<ClientGenerator>().Generate("app").Modules.ToDictionary(m => m.Filename, m => m.Text);
        modules["warnings"] = string.Join("\n", scope.ServiceProvider.GetRequiredService<WarningStore>().GetValues());
        return modules;
    });

    [Theory]
    [InlineData("warnings", "Skipping descriptor a/download/{id}: unknown source param")] // UrlOnly with a route parameter
    [InlineData("types.ts", "marks: (number | null)[];")] // list of nullable entries
    [InlineData("types.ts", "totals: Record<string, number>;")] // read-only dictionary interface
    [InlineData("types.ts", "} from '@x/core';")] // shared type with a member from the dependency package
    [InlineData("AClient.ts", "composeUrl('/a/get', { Id: id })")] // capitalised query parameter
    [InlineData("AClient.ts", "apiOptions.http.get(get_urlBuilder(id))")] // single capitalised parameter
    [InlineData("AClient.ts", "apiOptions.http.post(put_urlBuilder(body), body)")] // capitalised body parameter
    public void Generated_client_declares_and_uses_what_the_sample_controllers_need(string file, string expected)
    {
        Assert.Contains(expected, Generated.Value[file]);
    }
}
