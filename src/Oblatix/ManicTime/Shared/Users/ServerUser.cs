using Oblatix.ManicTime.Server;

namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// A user as the database keeps it. Password is the hash; Token, CookieSecret, LockSecret and
/// PasswordResetSecret are kept encrypted. Each change gives a changed copy.
/// </summary>
public record ServerUser
{
    public int UserId { get; init; }
    public string UserType { get; init; } = "";
    public string UserKey { get; init; } = "";
    public string Username { get; init; } = "";
    public string DisplayName { get; set; } = "";
    public string? Email { get; set; }
    public string? Password { get; init; }
    public string? Token { get; init; }
    public string? CookieSecret { get; init; }

    /// <summary>
    /// Set while the user is locked, or not yet activated; such a user cannot sign in.
    /// </summary>
    public string? LockSecret { get; init; }
    public string? PasswordResetSecret { get; init; }
    public DateTime? PasswordResetDate { get; init; }
    public string? MailError { get; init; }
    public int? PrimaryTeamId { get; init; }
    public bool IsArchived { get; init; }
    public bool Deleted { get; init; }

    /// <summary>
    /// The user's own settings (JSON), starting from the global defaults.
    /// </summary>
    public string? Settings { get; init; }

    public string Name => DisplayName;

    public static ServerUser CreateNew(string userType, string userKey, string username, string name, string? email)
    {
        return new ServerUser { UserType = userType, UserKey = userKey, Username = username, DisplayName = name, Email = email };
    }

    /// <summary>
    /// A new user for the source, not yet saved; a ManicTime user's lock secret is kept (encrypted),
    /// so the account stays inactive until it is unlocked with it.
    /// </summary>
    public static ServerUser Create(IUserSource userSource)
    {
        var manicTimeUser = userSource as ManicTimeUser;

        return CreateNew(userSource.UserType, userSource.UserKey, userSource.Username, manicTimeUser?.DisplayName ?? userSource.Username, null) with
        {
            LockSecret = manicTimeUser?.LockSecret is { } lockSecret ? TripleDesCipher.Encrypt(lockSecret) : null
        };
    }

    public ServerUser Update(string username, string displayName, string userKey, string? email)
    {
        return this with { Username = username, DisplayName = displayName, UserKey = userKey, Email = email ?? Email };
    }

    public ServerUser Archive() => this with { IsArchived = true };

    public ServerUser Delete() => this with { Deleted = true };

    public ServerUser Lock(string lockSecret) => this with { LockSecret = lockSecret };

    public ServerUser Unlock(string password, string token, string cookieSecret)
    {
        return this with { LockSecret = null, Password = password, Token = token, CookieSecret = cookieSecret };
    }

    public ServerUser ForgetPassword(string passwordResetSecret, DateTime passwordResetDate)
    {
        return this with { PasswordResetSecret = passwordResetSecret, PasswordResetDate = passwordResetDate };
    }

    public ServerUser ResetPassword(string password, string token, string cookieSecret)
    {
        return RemoveResetPassword() with { Password = password, Token = token, CookieSecret = cookieSecret };
    }

    public ServerUser ResetPasswordHard(string password, string token, string cookieSecret) => ResetPassword(password, token, cookieSecret);

    public ServerUser RemoveResetPassword() => this with { PasswordResetSecret = null, PasswordResetDate = null };

    public ServerUser SetMailError(string? mailError) => this with { MailError = mailError };

    public ServerUser SetPrimaryTeamId(int? primaryTeamId) => this with { PrimaryTeamId = primaryTeamId };
}

/// <summary>
/// A user of the "Windows" type, as <see cref="IUserDatabase.GetAllAsync"/> gives it.
/// </summary>
public record WindowsUser : ServerUser
{
    public WindowsUser(ServerUser user) : base(user)
    {
    }
}
