/*
 * Covers how users get a primary team. Saving a team through TeamDatabase sets it in the
 * background. PrimaryTeamUpdater.UpdateAsync replaces only missing or invalid choices.
 * PrimaryTeamUpdaterScheduler keeps one pending run, and a later call replaces it.
 * GroupByPrimaryTeam buckets items by the team their user points at. Tests that depend on the
 * background run poll the Users table through WaitForPrimaryTeamAsync instead of awaiting the work
 * directly.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Server.Database;
using Oblatix.ManicTime.Server.PrimaryTeams;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Server.Tests;

public class PrimaryTeamsTests
{
    [Fact]
    public async Task A_saved_team_becomes_its_members_primary_team()
    {
        await using var factory = new ServerFactory();
        using var scope = factory.Services.CreateScope();

        // Only SaveAsync is awaited here; the primary team is written afterwards in the
        // background, so the assertion polls for up to five seconds.
        var team = await scope.ServiceProvider.GetRequiredService<TeamDatabase>().SaveAsync(new Team { Name = "Team" }.AddMember(1, false), default);

        Assert.Equal(team.TeamId, await WaitForPrimaryTeamAsync(factory, 1, TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public async Task Only_missing_or_invalid_primary_teams_are_replaced_by_the_first_team_that_can_be_one()
    {
        await using var factory = new ServerFactory();
        using var scope = factory.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<IUserDatabase>();
        var valid = await TokenSignInTests.AddUserAsync(factory, "valid", "password", "valid-token");
        var moved = await TokenSignInTests.AddUserAsync(factory, "moved", "password", "moved-token");
        var environmentOnly = await TokenSignInTests.AddUserAsync(factory, "environment", "password", "environment-token");
        var database = scope.ServiceProvider.GetRequiredService<ServerDbContext>();
        database.Teams.AddRange(new Team { TeamId = 10, Name = "First" }, new Team { TeamId = 20, Name = "Second" });
        // Each user is set up to hit one case. "valid" belongs to teams 20 and 10. "moved" belongs
        // only to 10. The third user belongs to 10 only through EnvironmentId 3.
        database.TeamMembers.AddRange(
            new TeamMember { TeamId = 10, UserId = moved.UserId },
            new TeamMember { TeamId = 20, UserId = valid.UserId },
            new TeamMember { TeamId = 10, UserId = valid.UserId },
            new TeamMember { TeamId = 10, UserId = environmentOnly.UserId, EnvironmentId = 3 });
        await database.SaveChangesAsync();
        // The primary teams are stored after the memberships exist, giving the updater states to
        // judge, including team 20 for a user who is not a member of it.
        await users.SaveAsync(valid.SetPrimaryTeamId(20), default);
        await users.SaveAsync(moved.SetPrimaryTeamId(20), default);
        await users.SaveAsync(environmentOnly.SetPrimaryTeamId(10), default);

        await scope.ServiceProvider.GetRequiredService<PrimaryTeamUpdater>().UpdateAsync(default);

        var primaryTeams = (await users.GetAsync(UserDatabaseQuery.All, default)).ToDictionary(user => user.UserId, user => user.PrimaryTeamId);
        // Traced results: "valid" keeps 20 because that membership is still valid, even though
        // team 10 has the lower id. "moved" gets 10, its only qualifying team. The
        // environment-scoped membership does not qualify, so 10 is cleared to null. User 1 has no
        // team and stays null.
        Assert.Equal(20, primaryTeams[valid.UserId]);
        Assert.Equal(10, primaryTeams[moved.UserId]);
        Assert.Null(primaryTeams[environmentOnly.UserId]);
        Assert.Null(primaryTeams[1]);
    }

    [Fact]
    public async Task A_later_schedule_replaces_a_pending_one()
    {
        await using var factory = new ServerFactory();
        using (var scope = factory.Services.CreateScope())
        {
            var database = scope.ServiceProvider.GetRequiredService<ServerDbContext>();
            database.Teams.Add(new Team { TeamId = 10, Name = "Team" });
            database.TeamMembers.Add(new TeamMember { TeamId = 10, UserId = 1 });
            await database.SaveChangesAsync();
        }
        // Taken from the root provider, not from a scope, so this is the scheduler the running
        // server uses.
        var scheduler = factory.Services.GetRequiredService<PrimaryTeamUpdaterScheduler>();

        scheduler.Schedule(TimeSpan.FromMilliseconds(50));
        // The second call replaces the 50 ms run with one an hour away, so nothing runs during the
        // one-second wait and the user's primary team stays null.
        scheduler.Schedule(TimeSpan.FromHours(1));
        Assert.Null(await WaitForPrimaryTeamAsync(factory, 1, TimeSpan.FromSeconds(1)));

        // Scheduling again brings the pending run forward, and the update then sets team 10, the
        // user's only membership.
        scheduler.Schedule(TimeSpan.FromMilliseconds(50));
        Assert.Equal(10, await WaitForPrimaryTeamAsync(factory, 1, TimeSpan.FromSeconds(5)));
        // Stops the scheduler's pending work explicitly before the factory is disposed.
        await scheduler.StopAsync();
    }

    [Fact]
    public void Items_are_grouped_by_their_users_primary_team()
    {
        var team = new Team { TeamId = 10, Name = "Team" };
        var withTeam = new ServerUser { UserId = 1, PrimaryTeamId = 10 };
        var withoutTeam = new ServerUser { UserId = 2 };
        var withUnknownTeam = new ServerUser { UserId = 3, PrimaryTeamId = 99 };

        // withTeam is passed twice, and both copies land in the same group. User 2 has no primary
        // team, and user 3 points at team 99, which is not in the dictionary, so both are dropped.
        // That leaves exactly one group, keyed by the Team object.
        var groups = new[] { withTeam, withoutTeam, withUnknownTeam, withTeam }.GroupByPrimaryTeam(user => user, new Dictionary<int, Team> { [10] = team }).ToArray();

        Assert.Equal(team, Assert.Single(groups).Key);
        Assert.Equal([withTeam, withTeam], groups[0]);
    }

    /// <summary>
    /// Waits 50 ms before each read, so at least one read happens even with a zero timeout. Each
    /// read uses a fresh scope and AsNoTracking, so a cached entity cannot hide a value written by
    /// the background update. Returns the first non-null value, or null once the timeout has
    /// passed.
    /// </summary>
    private static async Task<int?> WaitForPrimaryTeamAsync(ServerFactory factory, int userId, TimeSpan timeout)
    {
        var until = DateTime.UtcNow + timeout;
        int? primaryTeamId;
        do
        {
            await Task.Delay(50);
            using var scope = factory.Services.CreateScope();
            primaryTeamId = (await scope.ServiceProvider.GetRequiredService<ServerDbContext>().Users.AsNoTracking().SingleAsync(user => user.UserId == userId)).PrimaryTeamId;
        }
        while (primaryTeamId == null && DateTime.UtcNow < until);

        return primaryTeamId;
    }
}
