/*
 * Reads and writes user rows in the ServerDbContext. Reads go untracked through GetAsync, which
 * builds its filter from the query. Writes go through SaveAsync, which stores the user, detaches
 * it and passes the stored copy to the cache. The update helpers read a fresh row, apply a record
 * `with` change and save the result. Deletes run straight in the database.
 */
using System.Runtime.Versioning;
using Microsoft.EntityFrameworkCore;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Shared.Users.Caching;

namespace Oblatix.ManicTime.Server.Database;

/// <summary>
/// The users table; every change also updates the <see cref="UserCache"/>, when there is one.
/// </summary>
public class UserDao(ServerDbContext database, UserCache? userCache) : IUserDatabase, IUserDao
{
    /// <summary>
    /// Reads within a unit of work, without the cache.
    /// </summary>
    public UserDao(IDatabaseUnitOfWork unitOfWork) : this(unitOfWork.Database, null)
    {
    }

    public async Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken)
    {
        // Untracked, so a changed copy of a returned user can later be passed to Update without
        // clashing with an instance the context already tracks.
        var users = database.Users.AsNoTracking();
        // Each filter applies only when the query sets it, and all of them combine with AND.
        // Archived and deleted users are left out unless the query includes them.
        if (query.UserType != null)
            users = users.Where(user => user.UserType == query.UserType);
        if (query.UserKey != null)
            users = users.Where(user => user.UserKey == query.UserKey);
        if (query.UserIds != null)
            users = users.Where(user => query.UserIds.Contains(user.UserId));
        if (query.Usernames != null)
            users = users.Where(user => query.Usernames.Contains(user.Username));
        if (query.IncludeArchived == false)
            users = users.Where(user => user.IsArchived == false);
        if (query.IncludeMarkedAsDeleted == false)
            users = users.Where(user => user.Deleted == false);

        return await users.ToArrayAsync(cancellationToken);
    }

    public async Task<ServerUser?> GetUserAsync(int userId, CancellationToken cancellationToken)
    {
        // UserId is the key, so at most one row matches; no match gives null.
        return (await GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken)).SingleOrDefault();
    }

    public async Task<ServerUser[]> GetAllAsync(CancellationToken cancellationToken)
    {
        // Rows of type "Windows" come back wrapped as WindowsUser; every other user is returned as
        // stored.
        return [.. (await GetAllUsersAsync(cancellationToken)).Select(user => user.UserType == "Windows" ? new WindowsUser(user) : user)];
    }

    public Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken)
    {
        return GetAsync(UserDatabaseQuery.All, cancellationToken);
    }

    public async Task<List<ServerUser>> GetUsersAsync(CancellationToken cancellationToken)
    {
        return [.. await GetAllUsersAsync(cancellationToken)];
    }

    public async Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken)
    {
        // A UserId of 0 marks a new user, and Add lets the database assign its id. Any other id
        // goes through Update, which writes every column of that row.
        var entry = user.UserId == 0 ? database.Users.Add(user) : database.Users.Update(user);
        await database.SaveChangesAsync(cancellationToken);
        // Detached so the context stops tracking this instance. A later save of another copy with
        // the same id would otherwise fail because that key is already tracked.
        entry.State = EntityState.Detached;

        // The cache gets the saved entity, which for a new user carries its assigned UserId.
        userCache?.Set(entry.Entity);

        return entry.Entity;
    }

    public Task<ServerUser> AddUserAsync(IUserSource userSource, string? settings, CancellationToken cancellationToken)
    {
        return SaveAsync(ServerUser.Create(userSource) with { Settings = settings }, cancellationToken);
    }

    public async Task UpdateWindowsUserAsync(int userId, string displayName, string? email, CancellationToken cancellationToken)
    {
        await UpdateAsync(userId, user => user with { DisplayName = displayName, Email = email }, cancellationToken);
    }

    public async Task ChangeUserEmailAsync(int userId, string? email, CancellationToken cancellationToken)
    {
        await UpdateAsync(userId, user => user with { Email = email }, cancellationToken);
    }

    [SupportedOSPlatform("windows")]
    public Task UpdateUserDetailsFromActiveDirectoryAsync(ServerUser user, CancellationToken cancellationToken)
    {
        return UpdateWindowsUserAsync(user.UserId, user.DisplayName, user.Email, cancellationToken);
    }

    public Task<ServerUser> DeactivateAsync(ServerUser serverUser, CancellationToken cancellationToken)
    {
        return SaveAsync(serverUser.Archive(), cancellationToken);
    }

    public async Task DeleteAsync(int userId, CancellationToken cancellationToken)
    {
        // Deletes in the database at once, without loading the row or calling SaveChanges. An
        // unknown id deletes nothing, yet is still removed from the cache.
        await database.Users.Where(user => user.UserId == userId).ExecuteDeleteAsync(cancellationToken);

        userCache?.Remove(userId);
    }

    private async Task UpdateAsync(int userId, Func<ServerUser, ServerUser> change, CancellationToken cancellationToken)
    {
        // Reads a fresh untracked row, so the changed copy can go through Update. An unknown id
        // throws UserNotFoundException before anything is saved.
        var user = await database.Users.AsNoTracking().SingleOrDefaultAsync(user => user.UserId == userId, cancellationToken)
            ?? throw new UserNotFoundException();

        await SaveAsync(change(user), cancellationToken);
    }
}
