/*
 * Gives access to the per-user switch kept under "groupCategoryUpdateSwitchPerUser" in the Global
 * settings; deleting a user removes that user's key and commits only if the key existed.
 */
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;

/// <summary>
/// For each user, whether group categories are updated.
/// </summary>
public class GroupCategoryUpdateSwitchPerUser(GlobalAppSettings globalAppSettings)
    : PerUserSettings(globalAppSettings, "groupCategoryUpdateSwitchPerUser")
{
    public Task DeleteAllAsync(int userId, CancellationToken cancellationToken) => RemoveUserAsync(userId, cancellationToken);
}

public static class GroupCategoryUpdateSwitchPerUserExtensions
{
    public static GroupCategoryUpdateSwitchPerUser GetGroupCategoryUpdateSwitchPerUser(this GlobalAppSettings globalAppSettings) => new(globalAppSettings);
}
