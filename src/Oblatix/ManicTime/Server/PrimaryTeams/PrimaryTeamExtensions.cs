/*
 * A team qualifies as a user's primary team only if it holds a membership for that user with no
 * environment id.
 */
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.PrimaryTeams;

public static class PrimaryTeamExtensions
{
    public static bool CanBePrimaryTeamForUser(this Team team, int userId)
    {
        return team.Members.Any(a =>
            a.UserId == userId &&
            a.EnvironmentId is null);
    }
}
