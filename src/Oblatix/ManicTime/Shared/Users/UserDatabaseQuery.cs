namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// Which users <see cref="IUserDatabase.GetAsync"/> gives. <see cref="All"/> gives every user that
/// is not marked as deleted, archived ones included; each With... narrows the query.
/// </summary>
public record UserDatabaseQuery
{
    public static readonly UserDatabaseQuery All = new();

    public string? UserType { get; init; }
    public string? UserKey { get; init; }
    public int[]? UserIds { get; init; }
    public string[]? Usernames { get; init; }
    public bool IncludeArchived { get; init; } = true;
    public bool IncludeMarkedAsDeleted { get; init; }

    public UserDatabaseQuery WithUserTypeAndKey(string userType, string userKey)
    {
        return this with { UserType = userType, UserKey = userKey };
    }

    public UserDatabaseQuery WithUserIds(params int[] userIds)
    {
        return this with { UserIds = userIds };
    }

    public UserDatabaseQuery WithUsernames(params string[] usernames)
    {
        return this with { Usernames = usernames };
    }
}
