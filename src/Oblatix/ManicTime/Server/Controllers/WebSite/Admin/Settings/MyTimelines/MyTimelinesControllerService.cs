/*
 * Merges one timeline into its owner's server tag timeline and then deletes the source timeline.
 * The caller needs the ImportTags permission. The source is looked up by key, its owner's server
 * tag timeline is found, and the two must be different timelines. Tags are imported in stack mode
 * while the target timeline is locked for update; that lock is released, and only then is the
 * source locked and deleted.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.ServerTagging;
using Oblatix.ManicTime.Shared.Tagging;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.Locking;
using System.Threading;
using Oblatix.ManicTime.Shared.Security;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.MyTimelines;

public class MyTimelinesControllerService
{
    private readonly ITimelineService _timelineService;
    private readonly ServerTagTimelineService _serverTagTimelineService;
    private readonly TagImportService _tagImportService;
    private readonly TimelineLockService _timelineLockService;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

    public MyTimelinesControllerService(
        ITimelineService timelineService,
        ServerTagTimelineService serverTagTimelineService,
        TagImportService tagImportService,
        TimelineLockService timelineLockService,
        IAuthorizationTokenAccessor authorizationTokenAccessor)
    {
        _timelineService = timelineService;
        _serverTagTimelineService = serverTagTimelineService;
        _tagImportService = tagImportService;
        _timelineLockService = timelineLockService;
        _authorizationTokenAccessor = authorizationTokenAccessor;
    }

    public async Task MergeTimelineIntoServerTagTimelineAsync(string sourceTimelineKey, CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ImportTags);

        var sourceTimeline = await _timelineService.GetTimelineAsync(sourceTimelineKey);
        // A missing source raises NotFoundException, and a missing target or a timeline merged
        // into itself raises OperationValidationException, all before any lock is taken or data
        // changes.
        if (sourceTimeline == null) throw new NotFoundException($"Timeline {sourceTimelineKey} not found!");

        var serverTagTimeline = await _serverTagTimelineService.GetServerTagTimelineAsync(sourceTimeline.OwnerId, cancellationToken);
        if (serverTagTimeline == null) throw new OperationValidationException($"Server tag timeline for user {sourceTimeline.OwnerId} not found!");
        if (serverTagTimeline.TimelineKey == sourceTimeline.TimelineKey) throw new OperationValidationException("Cannot merge same timeline!");

        // Each lock waits up to ten seconds; the target lock ends when the import finishes, before
        // the source is locked, so this method never holds both at once.
        using (var tagTimelineLock = await _timelineLockService.LockTimelineForUpdateAsync(serverTagTimeline.TimelineKey, TimeSpan.FromSeconds(10), cancellationToken))
        {
            await _tagImportService.ImportFromTimelineAsync(serverTagTimeline, sourceTimeline, TagMode.Stack, cancellationToken);
        }

        // The using declaration keeps the source lock until the method returns, so it covers the
        // delete.
        using var sourceTimelineLock = await _timelineLockService.LockTimelineForUpdateAsync(sourceTimeline.TimelineKey, TimeSpan.FromSeconds(10), cancellationToken);
        await _timelineService.DeleteTimelineAsync(sourceTimeline.TimelineKey, "Merged into server tag timeline", null, cancellationToken);
    }
}
