using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.TimeProviders;

namespace Oblatix.ManicTime.Server.Settings;

/// <summary>
/// A user's own daily work time, overriding the default one.
/// </summary>
public record CustomWorkTime(int UserId, double HoursPerDay);

public static class WorkTimeCustomWorkTimeSettings
{
    private const string Path = "workTime.customWorkTime";

    public static List<CustomWorkTime> GetWorkTimeCustomWorkTime(this IGlobalAppSettingsSnapshot snapshot)
    {
        return snapshot.Get<List<CustomWorkTime>>(Path) ?? [];
    }

    public static void SetWorkTimeCustomWorkTime(this IGlobalAppSettingsUpdater updater, List<CustomWorkTime> customWorkTimes)
    {
        updater.Set(Path, customWorkTimes);
    }

    /// <summary>
    /// Removes the e-mail reports of the scope that were sent to the user or have expired.
    /// </summary>
    public static void CollectUserEmailReportGarbage(this IGlobalAppSettingsUpdater updater, int userId, ILogger logger, TimeProvider timeProvider)
    {
        var reports = updater.Get<JObject[]>("emailReports") ?? [];
        var now = timeProvider.GetUtcDateTimeNow();
        var kept = reports.Where(report => (int?)report["userId"] != userId && ((DateTime?)report["expiresUtc"] ?? DateTime.MaxValue) > now).ToArray();
        if (kept.Length != reports.Length)
        {
            updater.Set("emailReports", kept);
            logger.LogInformation("Removed {Count} e-mail reports of user {UserId} or expired", reports.Length - kept.Length, userId);
        }
    }
}
