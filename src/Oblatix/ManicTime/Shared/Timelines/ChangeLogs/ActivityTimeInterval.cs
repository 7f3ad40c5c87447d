namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs;

/// <summary>
/// Start and end of an activity; the end never lies before the start.
/// </summary>
public record ActivityTimeInterval(DateTimeOffset StartTime, DateTimeOffset EndTime)
{
    public static ActivityTimeInterval? CreateValidOrNull(DateTimeOffset? startTime, DateTimeOffset? endTime)
    {
        if (startTime == null || endTime == null || endTime < startTime)
            return null;

        return new ActivityTimeInterval(startTime.Value, endTime.Value);
    }

    public KeyValuePair<string, object?> CreateFieldValue()
    {
        return new KeyValuePair<string, object?>("timeInterval", this);
    }
}
