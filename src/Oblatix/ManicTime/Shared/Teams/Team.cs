namespace Oblatix.ManicTime.Shared.Teams;

/// <summary>
/// A team and its members. An automatic team takes every new user.
/// </summary>
public record Team
{
    public int TeamId { get; init; }
    public string Name { get; init; } = "";
    public bool IsAutomatic { get; init; }
    public IReadOnlyList<TeamMember> Members { get; init; } = [];

    public Team AddMember(int userId, bool isManager)
    {
        return this with { Members = [.. Members, new TeamMember { TeamId = TeamId, UserId = userId, IsManager = isManager }] };
    }

    public Team RemoveMember(int userId)
    {
        return this with { Members = [.. Members.Where(member => member.UserId != userId)] };
    }
}

/// <summary>
/// A user's membership of a team, for the whole team or for one of its environments.
/// </summary>
public record TeamMember
{
    public int TeamMemberId { get; init; }
    public int TeamId { get; init; }
    public int UserId { get; init; }
    public int? EnvironmentId { get; init; }
    public bool IsManager { get; init; }
}
