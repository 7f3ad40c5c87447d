using Oblatix.ManicTime.Server.Database.ContextModel;

namespace Oblatix.ManicTime.Server.Database.Mapping;

public record DateTimeInterval(DateTime Start, DateTime End);

public static class DateTimeIntervalMapping
{
    /// <summary>
    /// A local time keeps the offsets of the local time zone; any other time is taken as UTC.
    /// </summary>
    public static DateTimeIntervalContext ToDateTimeIntervalContext(this DateTime dateTime)
    {
        var isLocal = dateTime.Kind == DateTimeKind.Local;

        return new DateTimeIntervalContext
        {
            DateTime_type = (int)dateTime.Kind,
            DateTime_utc = isLocal ? dateTime.ToUniversalTime() : dateTime,
            DateTime_visualUTCOffset = isLocal ? (int)TimeZoneInfo.Local.GetUtcOffset(dateTime).TotalMinutes : 0,
            DateTime_visualUTCOffsetBefore = isLocal && dateTime > DateTime.MinValue ? (int)TimeZoneInfo.Local.GetUtcOffset(dateTime.AddTicks(-1)).TotalMinutes : 0,
        };
    }
}
