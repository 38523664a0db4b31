/*
 * Records the current UTC time as the terms acceptance date, which moves GetOnboardingStatus past
 * its terms step.
 */
namespace Seldalia.InspectorApi.Services;
[Service]
public class SetAcceptedTerms
{
    private readonly ManageAppSettings manageAppSettings;
    public SetAcceptedTerms(ManageAppSettings manageAppSettings)
    {
        this.manageAppSettings = manageAppSettings;
    }

    public async Task Set()
    {
        await manageAppSettings.WriteDate("AcceptedTerms", DateTime.UtcNow);
    }
}
