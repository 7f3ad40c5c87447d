using Microsoft.EntityFrameworkCore;
using Oblatix.ManicTime.Server.Database;
using Oblatix.ManicTime.Server.Database.ContextModel;

namespace Oblatix.ManicTime.Shared.ServerTagging;

/// <summary>
/// Each user's server tag timeline: the timeline of the server-tags schema that the user owns.
/// </summary>
public class ServerTagTimelineService(ServerDbContext database)
{
    public const string SchemaName = "ManicTime/ServerTags";

    public Task<TimelineContext?> GetServerTagTimelineAsync(int ownerId, CancellationToken cancellationToken)
    {
        return database.Timelines.AsNoTracking().FirstOrDefaultAsync(timeline => timeline.OwnerId == ownerId && timeline.SchemaName == SchemaName, cancellationToken);
    }
}
