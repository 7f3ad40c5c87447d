using Microsoft.EntityFrameworkCore;
using Oblatix.ManicTime.Server.Database;
using Oblatix.ManicTime.Server.PrimaryTeams;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Shared.Teams;

/// <summary>
/// The teams and their members, and the users' primary teams. Each save is published as a
/// <see cref="TeamSaved"/>.
/// </summary>
public class TeamDatabase(ServerDbContext database, IUserDatabase userDatabase, TransactionManager transactionManager, IObserver<TeamSaved> teamSaved)
{
    public TransactionManager TransactionManager { get; } = transactionManager;

    public async Task<Team[]> GetAllAsync(CancellationToken cancellationToken)
    {
        var members = (await database.TeamMembers.AsNoTracking().ToArrayAsync(cancellationToken)).ToLookup(member => member.TeamId);
        var teams = await database.Teams.AsNoTracking().ToArrayAsync(cancellationToken);

        return [.. teams.Select(team => team with { Members = [.. members[team.TeamId]] })];
    }

    /// <summary>
    /// Stores the team with exactly its members; gives the stored team.
    /// </summary>
    public async Task<Team> SaveAsync(Team team, CancellationToken cancellationToken)
    {
        var entry = team.TeamId == 0 ? database.Teams.Add(team) : database.Teams.Update(team);
        await database.SaveChangesAsync(cancellationToken);
        entry.State = EntityState.Detached;
        var saved = entry.Entity;

        await database.TeamMembers.Where(member => member.TeamId == saved.TeamId).ExecuteDeleteAsync(cancellationToken);
        var members = team.Members.Select(member => member with { TeamMemberId = 0, TeamId = saved.TeamId }).ToArray();
        database.TeamMembers.AddRange(members);
        await database.SaveChangesAsync(cancellationToken);
        foreach (var member in members)
            database.Entry(member).State = EntityState.Detached;

        saved = saved with { Members = members };
        teamSaved.OnNext(new TeamSaved(saved));

        return saved;
    }

    /// <summary>
    /// Removes the user from every team.
    /// </summary>
    public Task DeleteAllForUserAsync(int userId, CancellationToken cancellationToken) =>
        database.TeamMembers.Where(member => member.UserId == userId).ExecuteDeleteAsync(cancellationToken);

    /// <summary>
    /// Adds the user to every automatic team.
    /// </summary>
    public async Task SetAutomaticTeamForUserAsync(int userId, CancellationToken cancellationToken)
    {
        foreach (var team in (await GetAllAsync(cancellationToken)).Where(team => team.IsAutomatic))
        {
            await AssignUserToTeamAsync(team, userId, false, cancellationToken);
        }
    }

    public async Task AssignUserToTeamAsync(int userId, int teamId, bool isManager, CancellationToken cancellationToken)
    {
        var team = (await GetAllAsync(cancellationToken)).Single(team => team.TeamId == teamId);
        await AssignUserToTeamAsync(team, userId, isManager, cancellationToken);
    }

    public async Task<Team?> GetPrimaryTeamByUserAsync(int userId, CancellationToken cancellationToken)
    {
        var user = await userDatabase.GetUserAsync(userId, cancellationToken);

        return user?.PrimaryTeamId is { } primaryTeamId
            ? (await GetAllAsync(cancellationToken)).SingleOrDefault(team => team.TeamId == primaryTeamId)
            : null;
    }

    /// <summary>
    /// Keeps the user's primary team while it can still be one, else sets the first team that can,
    /// or none.
    /// </summary>
    public async Task ChangePrimaryTeamByUserAsync(int userId, CancellationToken cancellationToken)
    {
        var user = await userDatabase.GetUserAsync(userId, cancellationToken);
        if (user == null)
            return;

        var primaryTeamId = ChoosePrimaryTeamId(await GetAllAsync(cancellationToken), user);
        if (primaryTeamId != user.PrimaryTeamId)
            await userDatabase.SaveAsync(user.SetPrimaryTeamId(primaryTeamId), cancellationToken);
    }

    /// <summary>
    /// The user's primary team while it can still be one, else the first team that can be, or none.
    /// </summary>
    public static int? ChoosePrimaryTeamId(IEnumerable<Team> teams, ServerUser user)
    {
        var candidates = teams.Where(team => team.CanBePrimaryTeamForUser(user.UserId)).ToArray();

        return candidates.Any(team => team.TeamId == user.PrimaryTeamId) ? user.PrimaryTeamId : candidates.FirstOrDefault()?.TeamId;
    }

    private async Task AssignUserToTeamAsync(Team team, int userId, bool isManager, CancellationToken cancellationToken)
    {
        if (team.Members.Any(member => member.UserId == userId && member.EnvironmentId == null) == false)
            await SaveAsync(team.AddMember(userId, isManager), cancellationToken);
    }
}
