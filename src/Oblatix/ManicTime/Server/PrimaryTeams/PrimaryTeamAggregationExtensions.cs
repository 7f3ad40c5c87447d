/*
 * Groups items by the team that each item's user names as primary. Items are dropped when the user
 * is null, has no primary team id, or has an id missing from teamById. The first overload resolves
 * the team, and the second filters out null teams and groups the rest.
 */
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.PrimaryTeams;

public static class PrimaryTeamAggregationExtensions
{
    public static IEnumerable<IGrouping<Team, T>> GroupByPrimaryTeam<T>(this IEnumerable<T> source, Func<T, ServerUser> getUser, IReadOnlyDictionary<int, Team> teamById)
    {
        return source.GroupByPrimaryTeam(a =>
        {
            var user = getUser(a);
            if (user is {PrimaryTeamId: not null})
                return teamById.GetValueOrDefault(user.PrimaryTeamId.Value);

            return null;
        });
    }

    public static IEnumerable<IGrouping<Team, T>> GroupByPrimaryTeam<T>(this IEnumerable<T> source,
        Func<T, Team?> getPrimaryTeam)
    {
        return source
            .Select(a => new {Item = a, Team = getPrimaryTeam(a)})
            .Where(a => a.Team is not null)
            .GroupBy(a => a.Team!, a => a.Item);
    }
}
