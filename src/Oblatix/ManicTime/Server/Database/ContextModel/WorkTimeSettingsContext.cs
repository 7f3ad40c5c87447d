namespace Oblatix.ManicTime.Server.Database.ContextModel;

/// <summary>
/// A user's work-time settings for a time span.
/// </summary>
public class WorkTimeSettingsContext
{
    public int WorkTimeSettingsId { get; set; }
    public string SettingsKey { get; set; } = "";
    public int UserId { get; set; }
    public DateTime DateTime_utc { get; set; }
    public TimeSpanContext TimeSpan { get; set; } = new();
    public string? Value { get; set; }
    public int? SessionVersionId { get; set; }
    public SessionVersionContext? SessionVersion { get; set; }
}

public class TimeSpanContext
{
    public DateTimeIntervalContext Start { get; set; } = new();
    public DateTimeIntervalContext End { get; set; } = new();
}

/// <summary>
/// A point in time as stored: its kind, the UTC time and the UTC offsets shown at and just before it.
/// </summary>
public class DateTimeIntervalContext
{
    public int DateTime_type { get; set; }
    public DateTime DateTime_utc { get; set; }
    public int DateTime_visualUTCOffset { get; set; }
    public int DateTime_visualUTCOffsetBefore { get; set; }
}

public class SessionVersionContext
{
    public int SessionVersionId { get; set; }
    public int Version { get; set; }
}
