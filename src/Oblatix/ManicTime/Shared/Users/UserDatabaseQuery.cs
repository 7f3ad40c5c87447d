namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// Which users <see cref="IUserDatabase.GetAsync"/> gives; each With... narrows the query.
/// </summary>
public record UserDatabaseQuery
{
    public static readonly UserDatabaseQuery All = new();

    public string? UserType { get; init; }
    public string? UserKey { get; init; }

    public UserDatabaseQuery WithUserTypeAndKey(string userType, string userKey)
    {
        return this with { UserType = userType, UserKey = userKey };
    }
}
