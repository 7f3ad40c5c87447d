/*
 * Updates stored user accounts through four async operations that share one pattern. Each looks up
 * the user in _userDatabase, takes the single match, calls an update method on the user object and
 * saves the result. A missing user yields null, except in SetMailErrorAsync, which throws. The
 * hard-reset and unlock paths hash the new password with _passwordHasher and encrypt the token and
 * cookie secret with TripleDesCipher before storing them. Each call runs inside a Profiler scope
 * that is disposed when the method returns.
 */
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    public async Task<ServerUser?> ResetPasswordHardAsync(ManicTimeUser manicTimeUser,
        CancellationToken cancellationToken)
    {
        using var scope = Profiler.Task("UserService.ResetPasswordHardAsync");

        // All three values are required. A null or empty one throws before any database call is
        // made.
        if (string.IsNullOrEmpty(manicTimeUser.Password) || string.IsNullOrEmpty(manicTimeUser.Token) ||
            string.IsNullOrEmpty(manicTimeUser.CookieSecret))
            throw new ArgumentException("ResetPasswordHard arguments are missing.");

        var users = await _userDatabase.GetAsync(
                UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey),
                cancellationToken)
            .ConfigureAwait(false);

        // SingleOrDefault returns null when nothing matches and throws InvalidOperationException
        // if the query returns more than one user.
        var user = users.SingleOrDefault();

        if (user == null)
            return null;

        var passwordHash = _passwordHasher.HashPassword(manicTimeUser.Password);

        var tokenKey = TripleDesCipher.Encrypt(manicTimeUser.Token);

        var cookieSecret = TripleDesCipher.Encrypt(manicTimeUser.CookieSecret);

        // The user object returned here, not the one loaded above, is the one passed to SaveAsync.
        user = user.ResetPasswordHard(passwordHash, tokenKey, cookieSecret);

        return await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
    }

    public async Task SetMailErrorAsync(int userId, string? mailError, CancellationToken cancellationToken)
    {
        using var scope = Profiler.Task("UserService.SetMailErrorAsync");

        var users =
            await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken)
                .ConfigureAwait(false);

        var user = users.SingleOrDefault();

        if (user == null)
            throw new ArgumentException($"User with id {userId} could not be found.");

        // Only "ManicTime" users with a non-empty LockSecret can have a mail error set. Any other
        // user throws InvalidOperationException and nothing is saved.
        if (user.UserType != "ManicTime")
            throw new InvalidOperationException("Invalid user type");

        if (string.IsNullOrEmpty(user.LockSecret))
            throw new InvalidOperationException("Invalid user active status.");

        user = user.SetMailError(mailError);

        await _userDatabase.SaveAsync(user, cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task<ServerUser?> SetPrimaryTeamAsync(int userId, int? primaryTeamId,
        CancellationToken cancellationToken)
    {
        using var scope = Profiler.Task("UserService.SetPrimaryTeamAsync");

        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken)
            .ConfigureAwait(false);

        var user = users.SingleOrDefault();

        if (user == null)
            return null;

        // A null primaryTeamId is passed through unchanged to SetPrimaryTeamId.
        user = user.SetPrimaryTeamId(primaryTeamId);

        return await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ServerUser?> UnlockUserAsync(IUserSource user, CancellationToken cancellationToken)
    {
        using var scope = Profiler.Task("UserService.UnlockUserAsync");

        // This direct cast throws InvalidCastException when the source is not a ManicTimeUser.
        var manicTimeUser = (ManicTimeUser)user;

        if (string.IsNullOrEmpty(manicTimeUser.LockSecret) ||
            string.IsNullOrEmpty(manicTimeUser.Password) ||
            string.IsNullOrEmpty(manicTimeUser.Token) ||
            string.IsNullOrEmpty(manicTimeUser.CookieSecret))
            throw new ArgumentException("UnlockUser arguments are missing.");

        var users = await _userDatabase.GetAsync(
                UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey),
                cancellationToken)
            .ConfigureAwait(false);

        var serverUser = users.SingleOrDefault();

        // A stored user with no lock secret cannot be unlocked, so it gets the same null result as
        // a missing user.
        if (serverUser == null || serverUser.LockSecret == null)
            return null;

        // The stored secret is decrypted and compared with the plain value supplied. A mismatch
        // returns null before any hashing or saving happens.
        if (TripleDesCipher.Decrypt(serverUser.LockSecret) != manicTimeUser.LockSecret)
            return null;

        var passwordHash = _passwordHasher.HashPassword(manicTimeUser.Password);

        var tokenKey = TripleDesCipher.Encrypt(manicTimeUser.Token);

        var cookieSecret = TripleDesCipher.Encrypt(manicTimeUser.CookieSecret);

        serverUser = serverUser.Unlock(passwordHash, tokenKey, cookieSecret);

        return await _userDatabase.SaveAsync(serverUser, cancellationToken).ConfigureAwait(false);
    }
}
