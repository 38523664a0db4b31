/*
 * Sets the ViewedWelcome flag to true, after which GetOnboardingStatus stops returning its welcome
 * step.
 */
namespace Seldalia.InspectorApi.Services;
[Service]
public class SetViewedWelcome
{
    private readonly ManageAppSettings manageAppSettings;
    public SetViewedWelcome(ManageAppSettings manageAppSettings)
    {
        this.manageAppSettings = manageAppSettings;
    }

    public async Task Set()
    {
        await manageAppSettings.WriteBoolean("ViewedWelcome", true);
    }
}
