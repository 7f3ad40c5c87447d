/*
 * Finds one server user by user type and key and, for a reset request, records an encrypted reset
 * secret and date on that user and saves it.
 */
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    public async Task<ServerUser?> ForgetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task("UserService.ForgetPasswordAsync");
        // An empty secret or a missing date is a caller error, thrown before any lookup.
        if (string.IsNullOrEmpty(manicTimeUser.PasswordResetSecret) || manicTimeUser.PasswordResetDate is not {} passwordResetDate)
            throw new ArgumentException("ForgetPassword arguments are missing.");
        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey), cancellationToken).ConfigureAwait(false);
        // No match, or any non-empty lock secret, returns null without saving; SingleOrDefault
        // throws if several users match.
        if (users.SingleOrDefault() is not {} user || !string.IsNullOrEmpty(user.LockSecret))
            return null;
        // Only the encrypted secret reaches the user record; the caller gets what SaveAsync
        // returns.
        var serverUser = user.ForgetPassword(TripleDesCipher.Encrypt(manicTimeUser.PasswordResetSecret), passwordResetDate);
        return await _userDatabase.SaveAsync(serverUser, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ServerUser?> GetAsync(IUserSource userSource, CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task("UserService.GetAsync");
        var query = UserDatabaseQuery.All.WithUserTypeAndKey(userSource.UserType, userSource.UserKey);
        var users = await _userDatabase.GetAsync(query, cancellationToken).ConfigureAwait(false);
        // Null when nothing matches; throws when several users share the type and key.
        return users.SingleOrDefault();
    }

}
