using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.Teams;

/// <summary>
/// For each user, the teams the user is linked to.
/// </summary>
public class UserToTeamsDatabase(GlobalAppSettings globalAppSettings) : PerUserSettings(globalAppSettings, "userToTeams")
{
    public Task DeleteAllForUserAsync(int userId, CancellationToken cancellationToken) => RemoveUserAsync(userId, cancellationToken);
}

public static class UserToTeamsExtensions
{
    public static UserToTeamsDatabase GetUserToTeamsDatabase(this GlobalAppSettings globalAppSettings) => new(globalAppSettings);
}
