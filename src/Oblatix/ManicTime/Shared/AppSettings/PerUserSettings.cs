namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// Values kept for each user in one section of the Global settings, under the user's id.
/// </summary>
public abstract class PerUserSettings(GlobalAppSettings globalAppSettings, string section)
{
    protected async Task RemoveUserAsync(int userId, CancellationToken cancellationToken)
    {
        using var updater = await globalAppSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);
        if (updater.Delete($"{section}.{userId}"))
        {
            await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}

/// <summary>
/// The JSON settings that a new user starts with.
/// </summary>
public class UserJsonSettingsDatabase(GlobalAppSettings globalAppSettings)
{
    public Task<string?> GetGlobalDefaultsAsync()
    {
        return Task.FromResult(globalAppSettings.GetSnapshot().Get<string>("userJsonSettings.globalDefaults"));
    }
}

public static class UserJsonSettingsExtensions
{
    public static UserJsonSettingsDatabase GetUserJSONSettingsDatabase(this GlobalAppSettings globalAppSettings) => new(globalAppSettings);
}
