/*
 * Returns the stored, non-deleted user with the given username, or otherwise builds a new
 * ServerUser that is never saved here.
 */
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

partial class UserService
{
    async Task<ServerUser> GetOrCreateNonPersistedUser(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
    {
        using (Profiler.Task())
        {
            var existingUser = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUsernames(manicTimeUser.Username), cancellationToken).ConfigureAwait(false)).SingleOrDefault();
            // A deleted record counts as absent, so a fresh unsaved user is returned in its place.
            if (existingUser != null && !existingUser.Deleted)
            {
                return existingUser;
            }

            return ServerUser.Create(manicTimeUser);
        }
    }
}
