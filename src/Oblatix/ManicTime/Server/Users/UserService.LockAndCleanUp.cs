/*
 * Part of the user service that locks a user and runs two database clean-ups: purging references
 * of users marked deleted and clearing password reset secrets older than a day. Each method opens
 * a profiling scope for its whole run, reads users with a query, then saves changes back one user
 * at a time.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.TimeProviders;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users {
  /// <summary>
  /// Manages user accounts on the ManicTime server.
  /// </summary>
  public partial class UserService : IUserService {
    /// <inheritdoc />
    public async Task<ServerUser?> LockUserAsync(IUserSource user, CancellationToken cancellationToken = default) {
      using var profiling = Profiler.Task("UserService.LockUserAsync", null);

      // Any IUserSource that is not a ManicTimeUser throws InvalidCastException here; a null or
      // empty LockSecret is rejected before the database is read.
      var mtUser = (ManicTimeUser)user;
      if (string.IsNullOrEmpty(mtUser.LockSecret))
        throw new ArgumentException("LockUser arguments are missing.");
      var dbUser = (await _userDatabase.GetAsync(
        UserDatabaseQuery.All.WithUserTypeAndKey(mtUser.UserType, mtUser.UserKey), cancellationToken).ConfigureAwait(false)).SingleOrDefault();
      // No user matching type and key gives null, not an error; SingleOrDefault throws if several
      // match.
      if (dbUser == null) return null;
      return await _userDatabase.SaveAsync(dbUser.Lock(TripleDesCipher.Encrypt(mtUser.LockSecret)), cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task RemoveAllDeletedUserReferencesAsync(CancellationToken cancellationToken = default) {
      using var profiling = Profiler.Task("UserService.RemoveAllDeletedUserReferences", null);

      // The query must include users marked deleted, or the Deleted filter below would find none.
      var users = await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeMarkedAsDeleted = true }, cancellationToken).ConfigureAwait(false);
      foreach (var user in users.Where(a => a.Deleted))
        await RemoveAllUserReferencesAsync(user, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken = default) {
      using var profiling = Profiler.Task("UserService.RemoveAllExpiredPasswordResetsAsync", null);

      var users = await _userDatabase.GetAsync(UserDatabaseQuery.All, cancellationToken).ConfigureAwait(false);
      // TotalDays > 1: a reset dated 25 hours ago (1.04 days) is cleared, one 23 hours old is
      // kept.
      var usersWithExpiredPasswordResetSecrets = users.Where(a => a.PasswordResetSecret != null && a.PasswordResetDate.HasValue && ((_timeProvider.GetUtcDateTimeNow() - a.PasswordResetDate.Value).TotalDays > 1));
      foreach (var user in usersWithExpiredPasswordResetSecrets)
        await _userDatabase.SaveAsync(user.RemoveResetPassword(), cancellationToken).ConfigureAwait(false);
    }

  }
}
