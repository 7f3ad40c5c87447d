namespace Oblatix.ManicTime.Server.Database.ContextModel;

/// <summary>
/// A timeline, kept under its key and owned by one user.
/// </summary>
public class TimelineContext
{
    public int TimelineId { get; set; }
    public string TimelineKey { get; set; } = "";
    public int OwnerId { get; set; }
    public string SchemaName { get; set; } = "";
}

/// <summary>
/// A timeline that a user has, beside those the user owns.
/// </summary>
public class UserTimelineContext
{
    public int UserTimelineId { get; set; }
    public int UserId { get; set; }
    public int TimelineId { get; set; }
}

/// <summary>
/// A tag on a timeline, from one time to another.
/// </summary>
public class TagContext
{
    public int TagId { get; set; }
    public int TimelineId { get; set; }
    public string Name { get; set; } = "";
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
}
