namespace Oblatix.ManicTime.Shared.Users;

public interface IUserDatabase
{
    Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken);

    Task<ServerUser?> GetUserAsync(int userId, CancellationToken cancellationToken);

    /// <summary>
    /// Every user, those of the "Windows" type as <see cref="WindowsUser"/>.
    /// </summary>
    Task<ServerUser[]> GetAllAsync(CancellationToken cancellationToken);

    Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Adds a user whose UserId is 0, else updates it; gives the stored user.
    /// </summary>
    Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken);

    /// <summary>
    /// Adds a new, not yet activated user for the source, with the given settings.
    /// </summary>
    Task<ServerUser> AddUserAsync(IUserSource userSource, string? settings, CancellationToken cancellationToken);

    Task UpdateWindowsUserAsync(int userId, string displayName, string? email, CancellationToken cancellationToken);

    Task DeleteAsync(int userId, CancellationToken cancellationToken);
}
