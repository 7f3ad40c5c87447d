/*
 * Renames case-insensitive duplicate Windows usernames so that one account keeps each name, and
 * resets a user's password once a reset secret is verified. RenameDuplicateUsernames loads every
 * user, picks a keeper in each duplicate group and saves the others under "_old" names.
 * ResetPasswordAsync loads the user by type and key and compares the decrypted stored secret
 * through SecretsEqual. Only on a match does it save the new password hash and the encrypted token
 * and cookie secrets.
 */
using System.Security.Cryptography;
using System.Text;
using Oblatix.ManicTime.Server.Authentication;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users
{
    /// <summary>
    /// Service for retrieving and saving users in database server.
    /// </summary>
    public partial class UserService : IUserService
    {
        /// <inheritdoc/>
        public async Task RenameDuplicateUsernames(CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task("UserService.RenameDuplicateUsernames");
            var serverUsers = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
            // Grouping ignores case, so "Bob" and "bob" collide, and only groups with two or more
            // users are kept.
            var duplicates = serverUsers
                .Where(a => a.UserType == "Windows")
                .GroupBy(a => a.Username, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(a => a.Key, a => a.ToArray())
                .Where(a => a.Value.Length > 1);

            foreach (var (username, users) in duplicates)
            {
                ServerUser activeUser;
                // The Windows user finder is asked who owns the name only when the configured
                // authentication type is Windows.
                ServerUser? windowsUser = _globalAppSettings.GetSnapshot().AuthenticationType() == "Windows" ? _windowsUserFinder.Find(username) : null;
                if (windowsUser is not null)
                {
                    // Keeps the duplicate whose key matches the found account, otherwise the first
                    // in the group.
                    activeUser = users.SingleOrDefault(a => a.UserKey == windowsUser.UserKey) ?? users[0];
                }
                else
                {
                    activeUser = users[0];
                }

                var suffixIndex = 0;
                var toBeRenamed = users.Where(a => a != activeUser);
                foreach (var user in toBeRenamed)
                {
                    // Example: for three "bob" users, the two not kept become "bob_old" and then
                    // "bob_old1".
                    var newUsername = user.Username + "_old" + (suffixIndex == 0 ? "" : suffixIndex.ToString());
                    await _userDatabase.SaveAsync(user.Update(newUsername, user.DisplayName, user.UserKey, null), cancellationToken).ConfigureAwait(false);
                    ApplicationLog.WriteInfo($"User with id {user.UserId} renamed from {user.Username} to {newUsername}.");
                    suffixIndex++;
                }
            }
        }

        /// <inheritdoc/>
        public async Task<ServerUser?> ResetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task("UserService.ResetPasswordAsync");

            // All four values are required, and a missing one throws instead of returning null.
            if (string.IsNullOrEmpty(manicTimeUser.PasswordResetSecret) || string.IsNullOrEmpty(manicTimeUser.Password) || string.IsNullOrEmpty(manicTimeUser.Token) || string.IsNullOrEmpty(manicTimeUser.CookieSecret))
            {
                throw new ArgumentException("ResetPassword arguments are missing.");
            }

            var user = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey), cancellationToken)
                .ConfigureAwait(false)).SingleOrDefault();
            // A missing user, an absent stored secret or a mismatch all lead to the null result
            // below.
            if (user?.PasswordResetSecret is not null && SecretsEqual(TripleDesCipher.Decrypt(user.PasswordResetSecret), manicTimeUser.PasswordResetSecret))
            {
                var passwordHash = _passwordHasher.HashPassword(manicTimeUser.Password);
                var tokenSecretHash = TripleDesCipher.Encrypt(manicTimeUser.Token);
                var cookieSecretHash = TripleDesCipher.Encrypt(manicTimeUser.CookieSecret);
                var serverUser = user.ResetPassword(passwordHash, tokenSecretHash, cookieSecretHash);
                return await _userDatabase.SaveAsync(serverUser, cancellationToken).ConfigureAwait(false);
            }

            return null;
        }

        private static bool SecretsEqual(string? expected, string actual)
        {
            if (expected is null)
            {
                return false;
            }

            // Compares UTF-8 bytes in fixed time, and byte arrays of different lengths give false.
            return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(expected), Encoding.UTF8.GetBytes(actual));
        }
    }
}
