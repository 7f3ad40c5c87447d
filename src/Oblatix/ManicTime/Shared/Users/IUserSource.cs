namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// Where a user comes from: its type and key identify it, the details are read from the source.
/// </summary>
public interface IUserSource
{
    ServerUserType UserType { get; }

    string UserKey { get; }

    Username Username { get; }

    Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken);
}

public record UserDetails(string? Name, string? Email);

public record GetOrCreateUserResult(ServerUser ServerUser, bool AlreadyExisted);

public class UserNotFoundException() : Exception("The user was not found.");

public enum ServerUserOperation
{
    View,
    Compare,
    Edit,
    Delete,
    Archive,
}

public static class UserTypeAndKey
{
    public static string Format(string userType, string userKey) => userType + ":" + userKey;
}
