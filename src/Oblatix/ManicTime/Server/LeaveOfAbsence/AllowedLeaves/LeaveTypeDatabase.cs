using Microsoft.EntityFrameworkCore;
using Oblatix.ManicTime.Server.Database;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;

/// <summary>
/// A kind of leave, such as vacation or sick leave.
/// </summary>
public class LeaveType
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

public class LeaveTypeDatabase(ServerDbContext database)
{
    /// <summary>
    /// Removes every leave type of the tenant; the database holds one tenant.
    /// </summary>
    public async Task DeleteAllForTenantAsync(CancellationToken cancellationToken)
    {
        await database.LeaveTypes.ExecuteDeleteAsync(cancellationToken);
    }
}
