using Microsoft.EntityFrameworkCore;
using Oblatix.ManicTime.Server.Database;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.TimeProviders;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

/// <summary>
/// A user's leave from one time to another.
/// </summary>
public class Leave
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public int? LeaveTypeId { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
}

public class LeaveService(ServerDbContext database, AnnualLeaveDatabase annualLeaveDatabase, GlobalAppSettings globalAppSettings, TimeProvider timeProvider)
{
    public async Task DeleteAllForUserAsync(int userId, CancellationToken cancellationToken)
    {
        await database.Leaves.Where(leave => leave.UserId == userId).ExecuteDeleteAsync(cancellationToken);
    }

    /// <summary>
    /// Gives the user the default annual allowance of the settings (none set: 0 days) for this year.
    /// </summary>
    public Task CreateEmployeeDefaultAnnualAllowanceAsync(int userId)
    {
        return annualLeaveDatabase.AddAsync(new AnnualLeave
        {
            UserId = userId,
            Year = timeProvider.GetUtcDateTimeNow().Year,
            Days = globalAppSettings.GetSnapshot().Get<double>("leaveOfAbsence.defaultAnnualAllowance"),
        }, CancellationToken.None);
    }
}
