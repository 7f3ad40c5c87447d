/*
 * Soft-deletes a user by id: it loads the matching record, saves a deleted copy, then removes the
 * user's references elsewhere.
 */
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

partial class UserService
{
    public async Task Delete(int userId, CancellationToken cancellationToken)
    {
        using (Profiler.Task())
        {
            var existing = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken).ConfigureAwait(false)).SingleOrDefault();
            // A missing or already deleted user is skipped, so a repeated call does nothing.
            if (existing != null && !existing.Deleted)
            {
                existing = await _userDatabase.SaveAsync(existing.Delete(), cancellationToken).ConfigureAwait(false);
                await RemoveAllUserReferencesAsync(existing, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
