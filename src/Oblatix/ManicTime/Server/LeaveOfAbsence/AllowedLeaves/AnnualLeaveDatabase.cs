/*
 * Stores each user's yearly leave allowances in the AnnualLeaves set. Reads are untracked,
 * AddAsync saves at once and detaches the added row, and the deletes run straight in the database
 * without loading rows.
 */
using Microsoft.EntityFrameworkCore;
using Oblatix.ManicTime.Server.Database;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;

/// <summary>
/// A user's allowance of leave days for a year.
/// </summary>
public class AnnualLeave
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public int Year { get; set; }
    public double Days { get; set; }
}

public class AnnualLeaveDatabase(ServerDbContext database)
{
    public async Task<AnnualLeave[]> GetAllAsync(CancellationToken cancellationToken)
    {
        return await database.AnnualLeaves.AsNoTracking().ToArrayAsync(cancellationToken);
    }

    public async Task AddAsync(AnnualLeave annualLeave, CancellationToken cancellationToken)
    {
        database.AnnualLeaves.Add(annualLeave);
        await database.SaveChangesAsync(cancellationToken);
        // After the save, Id holds the value the database assigned. Detaching lets the caller keep
        // or change the object without the context tracking it.
        database.Entry(annualLeave).State = EntityState.Detached;
    }

    public async Task DeleteAsync(int id, CancellationToken cancellationToken)
    {
        await database.AnnualLeaves.Where(leave => leave.Id == id).ExecuteDeleteAsync(cancellationToken);
    }

    public async Task DeleteByUserIdAsync(int userId, CancellationToken cancellationToken)
    {
        // Removes the user's allowances for every year; a user with no rows is not an error.
        await database.AnnualLeaves.Where(leave => leave.UserId == userId).ExecuteDeleteAsync(cancellationToken);
    }
}
