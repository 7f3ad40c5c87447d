namespace Oblatix.ManicTime.Server.BusinessLogic.Settings;

public static class WorkTimeSettings
{
    /// <summary>
    /// The settings key of work-time settings in the user-specific settings table.
    /// </summary>
    public const string SettingsKey = "WorkTime";
}
