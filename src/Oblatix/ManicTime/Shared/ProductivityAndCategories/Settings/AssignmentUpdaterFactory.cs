/*
 * Reads and deletes users' category assignments in the server database. GetOrCreate keeps one
 * UserAssignments per user id for the factory's lifetime, and each of those deletes all of its
 * user's rows in a single statement. CreateAsync loads every assignment untracked into an
 * AssignmentUpdater. The updater drops matching assignments from its list and records their ids
 * until CommitAsync deletes those rows.
 */
using Microsoft.EntityFrameworkCore;
using Oblatix.ManicTime.Server.Database;

namespace Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;

/// <summary>
/// A category assigned to a user.
/// </summary>
public class Assignment
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string CategoryKey { get; set; } = "";
}

public class AssignmentUpdaterFactory(ServerDbContext database)
{
    /// <summary>
    /// Filled lazily by GetOrCreate, so repeated calls for the same user id return the same object.
    /// </summary>
    private readonly Dictionary<int, UserAssignments> _userAssignments = [];

    public UserAssignments GetOrCreate(int userId, CancellationToken cancellationToken)
    {
        if (_userAssignments.TryGetValue(userId, out var userAssignments) == false)
            _userAssignments[userId] = userAssignments = new UserAssignments(database, userId);

        return userAssignments;
    }

    /// <summary>
    /// An updater over all assignments: removals are stored by its commit.
    /// </summary>
    public async Task<AssignmentUpdater> CreateAsync(CancellationToken cancellationToken)
    {
        return new AssignmentUpdater(database, await database.Assignments.AsNoTracking().ToListAsync(cancellationToken));
    }
}

public class UserAssignments(ServerDbContext database, int userId)
{
    public async Task DeleteAllAssignmentsAsync(CancellationToken cancellationToken)
    {
        await database.Assignments.Where(assignment => assignment.UserId == userId).ExecuteDeleteAsync(cancellationToken);
    }
}

public sealed class AssignmentUpdater(ServerDbContext database, List<Assignment> assignments) : IDisposable
{
    private readonly List<int> _removedIds = [];

    public void DeleteAll() => DeleteRange(_ => true);

    public void DeleteRange(Func<Assignment, bool> predicate)
    {
        // ToArray takes the matches first, because removing from the list while enumerating it
        // would throw.
        foreach (var assignment in assignments.Where(predicate).ToArray())
        {
            assignments.Remove(assignment);
            _removedIds.Add(assignment.Id);
        }
    }

    public async Task CommitAsync(CancellationToken cancellationToken)
    {
        // Deletes only the recorded ids in the database; clearing them afterwards means a second
        // commit deletes nothing more.
        await database.Assignments.Where(assignment => _removedIds.Contains(assignment.Id)).ExecuteDeleteAsync(cancellationToken);
        _removedIds.Clear();
    }

    public void Dispose()
    {
    }
}
