/*
 * Reads and writes the screenshot settings stored under the "screenshots" path of a settings
 * scope.
 */
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.Screenshots.Settings;

/// <summary>
/// Screenshot settings, kept in the Global settings scope.
/// </summary>
public record ScreenshotsSettings(bool Enabled, string? Dir, int? KeepDays, int? DaysLimitValue, bool IsImportant);

public static class ScreenshotsSettingsExtensions
{
    private const string Path = "screenshots";

    public static ScreenshotsSettings GetScreenshotsSettings(this IGlobalAppSettingsSnapshot snapshot)
    {
        // When nothing is stored, screenshots count as disabled with no directory and no limits.
        return snapshot.Get<ScreenshotsSettings>(Path) ?? new ScreenshotsSettings(false, null, null, null, false);
    }

    public static void SetScreenshotsSettings(this IGlobalAppSettingsUpdater updater, ScreenshotsSettings settings)
    {
        updater.Set(Path, settings);
    }

    public static void SetScreenshotsEnabled(this IGlobalAppSettingsUpdater updater, bool enabled)
    {
        // Writes only the nested enabled field and leaves the other stored screenshot values in
        // place; nothing is stored until the updater commits.
        updater.Set(Path + ".enabled", enabled);
    }
}
