using System.Runtime.Versioning;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

/// <summary>
/// Users of the server: getting and creating them, their passwords, locks and teams, and removing
/// them with everything that refers to them.
/// </summary>
public interface IUserService
{
    bool CanEditUsers { get; }

    /// <summary>
    /// Only the username is required. Each other part stays null unless given.
    /// </summary>
    IUserSource CreateUserSource(string username, string? displayName = null, string? password = null,
        string? token = null, string? cookieSecret = null, string? lockSecret = null,
        string? passwordResetSecret = null);

    Task<ServerUser?> GetAsync(IUserSource userSource, CancellationToken cancellationToken = default);

    Task<GetOrCreateUserResult> GetOrCreateUserAsync(IUserSource userSource, CancellationToken cancellationToken);

    Task<ServerUser[]> GetOrCreateUsersAsync(IEnumerable<IUserSource> userSources, CancellationToken cancellationToken);

    Task<ServerUser> CreateUserAsync(IUserSource manicTimeUser, CancellationToken cancellationToken);

    Task<bool> IsUserCountBelowLicenseLimitAsync(CancellationToken cancellationToken);

    Task<ServerUser?> ForgetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken = default);

    Task<ServerUser?> ResetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken);

    Task<ServerUser?> ResetPasswordHardAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken);

    Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken = default);

    Task<ServerUser?> LockUserAsync(IUserSource user, CancellationToken cancellationToken = default);

    Task<ServerUser?> UnlockUserAsync(IUserSource user, CancellationToken cancellationToken);

    Task ChangeUserEmailAsync(int userId, string? email, CancellationToken cancellationToken);

    Task SetMailErrorAsync(int userId, string? mailError, CancellationToken cancellationToken);

    Task<ServerUser?> SetPrimaryTeamAsync(int userId, int? primaryTeamId, CancellationToken cancellationToken);

    Task<ServerUser> DeactivateAsync(ServerUser serverUser, CancellationToken cancellationToken);

    /// <summary>
    /// Keyed by user id.
    /// </summary>
    Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllowedOperationsAsync(IEnumerable<ServerUser> users, int currentUserId, CancellationToken cancellationToken = default);

    Task<bool> CheckAllowedOperationsAsync(ServerUser user, int currentUserId, ServerUserOperation serverUserOperation, CancellationToken cancellationToken = default);

    Task Delete(int userId, CancellationToken cancellationToken);

    Task DeleteAsync(int userId, CancellationToken cancellationToken);

    Task RemoveAllUserReferences(ServerUser user, CancellationToken cancellationToken);

    Task RemoveAllDeletedUserReferencesAsync(CancellationToken cancellationToken = default);

    Task RenameDuplicateUsernames(CancellationToken cancellationToken);

    /// <summary>
    /// Windows only. Callers on other platforms must check the OS before calling.
    /// </summary>
    [SupportedOSPlatform("windows")]
    Task RenameDuplicateUsernamesAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Windows only, like the method above.
    /// </summary>
    [SupportedOSPlatform("windows")]
    Task UpdateUserDetailsFromActiveDirectoryAsync(IEnumerable<ServerUser> users, CancellationToken cancellationToken);
}
