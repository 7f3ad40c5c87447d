/*
 * Two per-user settings stores kept in the global app settings, each built on PerUserSettings
 * under its own section name. Each adds only a delete by user id, which hands off to
 * RemoveUserAsync. The extension methods build a new store over the given settings on every call.
 */
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence.Calculations;

/// <summary>
/// For each user, how leave accrual rules were reconciled.
/// </summary>
public class LeaveAccrualRuleReconciliationDatabase(GlobalAppSettings globalAppSettings)
    : PerUserSettings(globalAppSettings, "leaveAccrualRuleReconciliation")
{
    public Task DeleteByUserIdAsync(int userId, CancellationToken cancellationToken) => RemoveUserAsync(userId, cancellationToken);
}

/// <summary>
/// For each user, how the leave balance is adjusted.
/// </summary>
public class LeaveBalanceAdjustmentModeDatabase(GlobalAppSettings globalAppSettings)
    : PerUserSettings(globalAppSettings, "leaveBalanceAdjustmentMode")
{
    public Task DeleteByUserIdAsync(int userId, CancellationToken cancellationToken) => RemoveUserAsync(userId, cancellationToken);
}

public static class LeaveCalculationSettingsExtensions
{
    public static LeaveAccrualRuleReconciliationDatabase GetLeaveAccrualRuleReconciliationDatabase(this GlobalAppSettings globalAppSettings) => new(globalAppSettings);

    public static LeaveBalanceAdjustmentModeDatabase GetLeaveBalanceAdjustmentModeDatabase(this GlobalAppSettings globalAppSettings) => new(globalAppSettings);
}
