using Microsoft.EntityFrameworkCore;
using Oblatix.ManicTime.Server.Database;

namespace Oblatix.ManicTime.Server.Security.ServerRoles;

/// <summary>
/// Which users hold which role on which resource.
/// </summary>
public class ServerRoleDatabase(ServerDbContext database)
{
    /// <summary>
    /// Adds one membership for each id. An empty list adds nothing, and a membership that already
    /// exists makes the save fail.
    /// </summary>
    public async Task AddMembersAsync(ResourceRoleKey key, CancellationToken cancellationToken, params int[] userIds)
    {
        database.ServerRoleMembers.AddRange(userIds.Select(userId => new ServerRoleMember(key.ResourceKey.Value, key.ServerRoleId, userId)));
        await database.SaveChangesAsync(cancellationToken);
    }

    public async Task RemoveMembersAsync(ResourceRoleKey key, CancellationToken cancellationToken, params int[] userIds)
    {
        // Removes the listed users only from this role on this resource. Ids without that
        // membership are skipped.
        await database.ServerRoleMembers
            .Where(member => member.ResourceKey == key.ResourceKey.Value && member.ServerRoleId == key.ServerRoleId && userIds.Contains(member.UserId))
            .ExecuteDeleteAsync(cancellationToken);
    }

    public async Task RemoveUserFromAllServerRolesAsync(int userId, CancellationToken cancellationToken)
    {
        // Removes the user from every role on every resource.
        await database.ServerRoleMembers.Where(member => member.UserId == userId).ExecuteDeleteAsync(cancellationToken);
    }

    public Task<bool> IsMemberAsync(ResourceRoleKey key, int userId, CancellationToken cancellationToken)
    {
        // Needs an exact match of resource, role and user. The same role on another resource does
        // not count.
        return database.ServerRoleMembers.AnyAsync(
            member => member.ResourceKey == key.ResourceKey.Value && member.ServerRoleId == key.ServerRoleId && member.UserId == userId,
            cancellationToken);
    }
}

public record ServerRoleMember(string ResourceKey, string ServerRoleId, int UserId);
