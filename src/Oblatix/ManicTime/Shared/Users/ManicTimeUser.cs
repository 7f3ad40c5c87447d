namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// A user who signs in with the server's own password; the key is the lower-cased username. The
/// secrets are given in plain text.
/// </summary>
public class ManicTimeUser(
    string username,
    string? displayName = null,
    string? password = null,
    string? token = null,
    string? cookieSecret = null,
    string? lockSecret = null,
    string? passwordResetSecret = null) : IUserSource
{
    public ServerUserType UserType => "ManicTime";

    public string UserKey { get; } = username.Trim().ToLower();

    public Username Username { get; } = Username.New(username);

    public string? DisplayName { get; } = displayName;
    public string? Password { get; } = password;
    public string? Token { get; } = token;
    public string? CookieSecret { get; } = cookieSecret;
    public string? LockSecret { get; } = lockSecret;
    public string? PasswordResetSecret { get; } = passwordResetSecret;
    public DateTime? PasswordResetDate { get; init; }

    public Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        return Task.FromResult<UserDetails?>(new UserDetails(DisplayName, null));
    }
}
