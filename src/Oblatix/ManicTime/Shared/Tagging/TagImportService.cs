using Microsoft.EntityFrameworkCore;
using Oblatix.ManicTime.Server.Database;
using Oblatix.ManicTime.Server.Database.ContextModel;

namespace Oblatix.ManicTime.Shared.Tagging;

/// <summary>
/// How imported tags meet the target's own: stacked onto them, all kept.
/// </summary>
public enum TagMode
{
    Stack,
}

public class TagImportService(ServerDbContext database)
{
    /// <summary>
    /// Copies the source timeline's tags onto the target timeline.
    /// </summary>
    public async Task ImportFromTimelineAsync(TimelineContext target, TimelineContext source, TagMode tagMode, CancellationToken cancellationToken)
    {
        var tags = await database.Tags.AsNoTracking().Where(tag => tag.TimelineId == source.TimelineId).ToArrayAsync(cancellationToken);
        var copies = tags.Select(tag => new TagContext { TimelineId = target.TimelineId, Name = tag.Name, StartTime = tag.StartTime, EndTime = tag.EndTime }).ToArray();
        database.Tags.AddRange(copies);
        await database.SaveChangesAsync(cancellationToken);
        foreach (var copy in copies)
            database.Entry(copy).State = EntityState.Detached;
    }
}
