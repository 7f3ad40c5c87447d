using Oblatix.ManicTime.Server.Database.ContextModel;

namespace Oblatix.ManicTime.Shared.Timelines;

public interface ITimelineService
{
    Task<TimelineContext[]> GetTimelinesAsync(CancellationToken cancellationToken);

    Task<TimelineContext?> GetTimelineAsync(string timelineKey);

    /// <summary>
    /// Deletes the timeline; the reason and the user who deleted it are logged.
    /// </summary>
    Task DeleteTimelineAsync(string timelineKey, string reason, int? deletedByUserId = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes every timeline that the user owns.
    /// </summary>
    Task DeleteAsync(int userId);
}
