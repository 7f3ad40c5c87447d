using Autofac;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.PrimaryTeams;

/// <summary>
/// Gives each user whose primary team is missing, or can no longer be one, the first team that can
/// be, or none.
/// </summary>
public class PrimaryTeamUpdater(ILifetimeScope lifetimeScope)
{
    public async Task UpdateAsync(CancellationToken cancellationToken)
    {
        await using var scope = lifetimeScope.BeginLifetimeScope();
        var userDatabase = scope.Resolve<IUserDatabase>();
        var teams = await scope.Resolve<TeamDatabase>().GetAllAsync(cancellationToken);

        foreach (var user in await userDatabase.GetAsync(UserDatabaseQuery.All, cancellationToken))
        {
            var primaryTeamId = TeamDatabase.ChoosePrimaryTeamId(teams, user);
            if (primaryTeamId != user.PrimaryTeamId)
                await userDatabase.SaveAsync(user.SetPrimaryTeamId(primaryTeamId), cancellationToken);
        }
    }
}
