// Stand-in for the vendor's update server, which cannot be had here. It answers
// GET versions/check-for-updates?version=&channel= from its own list of releases, the JSON file named
// by the setting "Releases" (default: releases.json beside this program), read on every request:
// the newest release of the channel newer than `version` as `newVersion`, or `newVersion: null`.
// Run: dotnet run --project stubs/UpdateServer -- --urls http://127.0.0.1:5090 [--Releases file.json]
using System.Text.Json;

var app = WebApplication.CreateBuilder(args).Build();
var releasesPath = app.Configuration["Releases"] ?? Path.Combine(AppContext.BaseDirectory, "releases.json");

app.MapGet("versions/check-for-updates", (string version, string? channel) =>
{
    if (!Version.TryParse(version, out var current)) return Results.BadRequest("Bad version");
    var releases = JsonSerializer.Deserialize<List<Release>>(File.ReadAllText(releasesPath), JsonSerializerOptions.Web)!;
    var newest = releases
        .Where(r => (channel == null || r.Channel == channel) && r.Version > current)
        .MaxBy(r => r.Version);
    return Results.Ok(new { newVersion = newest });
});

app.Run();

internal record Release(int Major, int Minor, int Patch, string UpdaterUrl, string? Description, string Channel)
{
    [System.Text.Json.Serialization.JsonIgnore]
    public Version Version => new(Major, Minor, Patch);
}
