/*
 * Stores the current UTC time as a date under the LastAdShow setting key whenever Set is called.
 */
namespace Seldalia.InspectorApi.Services;
[Service]
public class SetViewedAd
{
    private readonly ManageAppSettings manageAppSettings;
    public SetViewedAd(ManageAppSettings manageAppSettings)
    {
        this.manageAppSettings = manageAppSettings;
    }

    public async Task Set()
    {
        await manageAppSettings.WriteDate("LastAdShow", DateTime.UtcNow);
    }
}
