/*
 * Reads and deletes timeline rows directly through the database context. Reads are untracked, and
 * deletes run as single set-based statements that bypass tracked entities.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Server.Database;
using Oblatix.ManicTime.Server.Database.ContextModel;

namespace Oblatix.ManicTime.Shared.Timelines;

/// <summary>
/// The timelines in the database.
/// </summary>
public class TimelineService(ServerDbContext database, ILogger<TimelineService> logger) : ITimelineService
{
    public async Task<TimelineContext[]> GetTimelinesAsync(CancellationToken cancellationToken)
    {
        return await database.Timelines.AsNoTracking().ToArrayAsync(cancellationToken);
    }

    public Task<TimelineContext?> GetTimelineAsync(string timelineKey)
    {
        // SingleOrDefault gives null when no timeline has the key and throws when more than one
        // has it.
        return database.Timelines.AsNoTracking().SingleOrDefaultAsync(timeline => timeline.TimelineKey == timelineKey);
    }

    public async Task DeleteTimelineAsync(string timelineKey, string reason, int? deletedByUserId = null, CancellationToken cancellationToken = default)
    {
        await database.Timelines.Where(timeline => timeline.TimelineKey == timelineKey).ExecuteDeleteAsync(cancellationToken);
        // The log line is written even when no row matched the key.
        logger.LogInformation("Timeline {TimelineKey} deleted by user {UserId}: {Reason}", timelineKey, deletedByUserId, reason);
    }

    public async Task DeleteAsync(int userId)
    {
        // Runs without a cancellation token, so it cannot be cancelled.
        await database.Timelines.Where(timeline => timeline.OwnerId == userId).ExecuteDeleteAsync();
    }
}
