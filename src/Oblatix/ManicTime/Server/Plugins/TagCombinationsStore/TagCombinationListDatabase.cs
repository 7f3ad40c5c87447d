using Microsoft.EntityFrameworkCore;
using Oblatix.ManicTime.Server.Database;

namespace Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;

/// <summary>
/// A user's list of tag combinations.
/// </summary>
public class TagCombinationList
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string Name { get; set; } = "";
}

public class TagCombinationListDatabase(ServerDbContext database)
{
    public async Task DeleteForUserAsync(int userId, CancellationToken cancellationToken)
    {
        await database.TagCombinationLists.Where(list => list.UserId == userId).ExecuteDeleteAsync(cancellationToken);
    }

    /// <summary>
    /// Removes every list of the tenant; the database holds one tenant.
    /// </summary>
    public async Task DeleteAllForTenantAsync(CancellationToken cancellationToken)
    {
        await database.TagCombinationLists.ExecuteDeleteAsync(cancellationToken);
    }
}
