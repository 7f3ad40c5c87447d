using Microsoft.EntityFrameworkCore;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Shared.Users.Caching;

namespace Oblatix.ManicTime.Server.Database;

/// <summary>
/// The users table; every save also updates the <see cref="UserCache"/>.
/// </summary>
public class UserDao(ServerDbContext database, UserCache userCache) : IUserDatabase
{
    public async Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken)
    {
        var users = database.Users.AsNoTracking();
        if (query.UserType != null)
            users = users.Where(user => user.UserType == query.UserType);
        if (query.UserKey != null)
            users = users.Where(user => user.UserKey == query.UserKey);

        return await users.ToArrayAsync(cancellationToken);
    }

    public async Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken)
    {
        var entry = user.UserId == 0 ? database.Users.Add(user) : database.Users.Update(user);
        await database.SaveChangesAsync(cancellationToken);
        entry.State = EntityState.Detached;

        userCache.Set(entry.Entity);

        return entry.Entity;
    }
}
