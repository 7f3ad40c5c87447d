namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// A user as the database keeps it. Password is the hash; Token and LockSecret are kept encrypted.
/// </summary>
public record ServerUser
{
    public int UserId { get; init; }
    public string UserType { get; init; } = "";
    public string UserKey { get; init; } = "";
    public string Username { get; init; } = "";
    public string Name { get; init; } = "";
    public string? Password { get; init; }
    public string? Token { get; init; }
    public string? LockSecret { get; init; }
}
