/*
 * Finds a user by type and key under an async lock keyed on that pair, creating and saving one
 * from the source's details when none is stored, or saving a changed username when one is. A new
 * user is archived before saving if the count of non-archived users has reached the licensed copy
 * count. The batch method runs the single lookup once per source, one after another.
 */
using System.Runtime.CompilerServices;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    public async Task<GetOrCreateUserResult> GetOrCreateUserAsync(IUserSource userSource, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("UserService.GetOrCreateUserAsync");

        // The per-key lock stops two concurrent calls for the same user from both finding nothing
        // and each inserting a record.
        using (await _getOrCreateUserLock.LockAsync(UserTypeAndKey.Format(userSource.UserType, userSource.UserKey), cancellationToken).ConfigureAwait(false))
        {
            var dbQuery = UserDatabaseQuery.All.WithUserTypeAndKey(userSource.UserType, userSource.UserKey);
            var existingUsers = await _userDatabase
                .GetAsync(dbQuery, cancellationToken)
                .ConfigureAwait(false);
                
            // SingleOrDefault throws if more than one stored user matches the type and key.
            var user = existingUsers.SingleOrDefault();
            if (user is null)
            {
                // The check matches the exact type only, so subclasses of ManicTimeUser can still
                // be created.
                if (userSource.GetType() == typeof(ManicTimeUser))
                    throw new UserNotFoundException();
                
                using var __ = Profiler.Task("CreateUser");
                // Null details give an empty name and a null email below.
                UserDetails? userDetails = await userSource.GetUserDetailsAsync(TimeSpan.FromSeconds(10), cancellationToken);
                user = ServerUser.CreateNew(
                    userType: userSource.UserType,
                    userKey: userSource.UserKey,
                    username: userSource.Username ?? "",
                    name: userDetails?.Name ?? "",
                    email: userDetails?.Email);

                // The count is taken before this user is saved. Example: 5 copies and 5 active
                // users gives 5 < 5, false, so the user is stored archived.
                bool isUserCountBelowLicenseLimit = await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false); 
                if (!isUserCountBelowLicenseLimit)
                    user = user.Archive();
                user = await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);

                return new GetOrCreateUserResult(user, false);
            }

            // Only the username is synced, and a null source username counts as empty.
            if (user.Username != (userSource.Username ?? ""))
                user = await _userDatabase.SaveAsync(user.Update(userSource.Username ?? "", user.Name, user.UserKey, null), cancellationToken).ConfigureAwait(false);
            
            // The flag is true for a found user and false for a created one.
            return new GetOrCreateUserResult(user, true);
        }
    }
    
    public async Task<ServerUser[]> GetOrCreateUsersAsync(IEnumerable<IUserSource> userSources, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("UserService.GetOrCreateUsersAsync");

        var serverUsers = new List<ServerUser>();
        foreach (var userSource in userSources)
        {
            var getOrCreateUserResult = await GetOrCreateUserAsync(userSource, cancellationToken).ConfigureAwait(false);
            serverUsers.Add(getOrCreateUserResult.ServerUser);
        }
        
        return serverUsers.ToArray();
    }

    public async Task<bool> IsUserCountBelowLicenseLimitAsync(CancellationToken cancellationToken)
    {
        var license = _licenseReader.Load();
        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeArchived = false }, cancellationToken).ConfigureAwait(false);
        // With no license, one copy is assumed, so only the first active user fits.
        return users.Length < (license?.License.Copies ?? 1);
    }
}
