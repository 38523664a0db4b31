namespace Seldalia.UpdaterShared;

/// <summary>
/// The update server's answer to versions/check-for-updates; NewVersion is null when no newer release exists.
/// </summary>
public class VersionCheckResult
{
    public VersionCheckRelease? NewVersion { get; set; }
}

public class VersionCheckRelease
{
    public int Major { get; set; }
    public int Minor { get; set; }
    public int Patch { get; set; }
    public required string UpdaterUrl { get; set; }
    public string? Description { get; set; }
}
