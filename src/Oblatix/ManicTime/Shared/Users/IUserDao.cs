using System.Runtime.Versioning;

namespace Oblatix.ManicTime.Shared.Users;

public interface IUserDao
{
    Task ChangeUserEmailAsync(int userId, string? email, CancellationToken cancellationToken);

    /// <summary>
    /// Stores the display name and e-mail that the user carries, as read from the directory.
    /// </summary>
    [SupportedOSPlatform("windows")]
    Task UpdateUserDetailsFromActiveDirectoryAsync(ServerUser user, CancellationToken cancellationToken);

    /// <summary>
    /// Archives the user, so it no longer counts as an active user.
    /// </summary>
    Task<ServerUser> DeactivateAsync(ServerUser serverUser, CancellationToken cancellationToken);
}
