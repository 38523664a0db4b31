/*
 * Asks the update server whether a newer release exists for the running version. It maps the
 * answer to an UpdateStatus with a display version, updater URL and description. Results are
 * cached for five minutes per version string, so repeated checks within that window send no new
 * request. Each request carries two headers: the install id from app settings and, on Windows, the
 * machine's MachineGuid from the cryptography registry key.
 */
using Seldalia.UpdaterShared;
using Microsoft.Win32;
using ZiggyCreatures.Caching.Fusion;
using Flurl;
using Flurl.Http;

namespace Seldalia.InspectorApi.Services;

[Service]
public class GetUpdateStatus
{
    private readonly IFusionCache _cache;
    private readonly ManageAppSettings _manageAppSettings;
    private readonly string _updateServerUrl;

    private const string UpdateServerUrl = "https://updates.vendor.example";
    private const string CacheKey = "update_status";

    public GetUpdateStatus(IFusionCache cache, ManageAppSettings manageAppSettings, IConfiguration configuration)
    {
        this._cache = cache;
        this._manageAppSettings = manageAppSettings;
        // A configured UpdateServerUrl overrides the built-in default address, and a missing key
        // falls back to that default.
        this._updateServerUrl = configuration["UpdateServerUrl"] ?? UpdateServerUrl;
    }

    public async Task<UpdateStatus> Get(string currentVersion)
    {
        // The version is part of the cache key, so checks for 1.2.0 and 1.3.0 are cached
        // separately.
        var cacheKey = $"{CacheKey}_{currentVersion}";
        return await this._cache.GetOrSetAsync(
            cacheKey,
            async _ => { return await this.GetFresh(currentVersion); },
            TimeSpan.FromMinutes(5)
        );
    }

    private async Task<UpdateStatus> GetFresh(string currentVersion)
    {
        var installId = await this._manageAppSettings.GetInstallId();
        // The machine id is null when the registry value is missing or there is no registry.
        var machineId = OperatingSystem.IsWindows() ? Registry.GetValue(
            @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography",
            "MachineGuid",
            null
        )?.ToString() : null;
        // Queries versions/check-for-updates on the prod channel, passing the current version as a
        // query parameter.
        var updateInfo = await new Url(this._updateServerUrl)
            .AppendPathSegment("versions/check-for-updates")
            .SetQueryParam("version", currentVersion)
            .SetQueryParam("channel", "prod")
            .WithHeader("X-INSTALL-ID", installId)
            .WithHeader("X-MACHINE-ID", machineId)
            .GetJsonAsync<VersionCheckResult>();

        // A null NewVersion means there is no newer release, so LatestRelease is null. Otherwise
        // major, minor and patch form the display version; for example, 2, 5 and 1 become "2.5.1".
        return new UpdateStatus()
        {
            LatestRelease = updateInfo.NewVersion == null
                ? null
                : new ReleaseDetails()
                {
                    DisplayVersion = $"{updateInfo.NewVersion.Major}.{updateInfo.NewVersion.Minor}.{updateInfo.NewVersion.Patch}",
                    UpdaterUrl = updateInfo.NewVersion.UpdaterUrl,
                    Description = updateInfo.NewVersion.Description,
                }
        };
    }
}

public class UpdateStatus
{
    public ReleaseDetails? LatestRelease { get; set; }
}

public class ReleaseDetails
{
    public required string DisplayVersion { get; set; }
    public required string UpdaterUrl { get; set; }
    public string? Description { get; set; }
}
