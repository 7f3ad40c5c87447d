/*
 * Reads and saves the global screenshot settings for signed-in callers who pass the ManageSettings
 * check. A read takes a fresh snapshot from GlobalAppSettings, and under OpenIdConnect
 * authentication it returns only the enabled flag. A save does nothing under OpenIdConnect.
 * Otherwise it opens a global-scope updater, applies one change and commits it. Reads take the
 * authentication type from the GlobalAppSettings snapshot, while saves take it from the injected
 * IGlobalAppSettingsSnapshot.
 */
namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.Screenshots;

using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Screenshots.Settings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

[Route("ui-api/screenshotsSettings")]
[Authorize]
public class ScreenshotsSettingsController : Controller
{
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;
    private readonly GlobalAppSettings _globalAppSettings;

    public ScreenshotsSettingsController(IAuthorizationTokenAccessor authorizationTokenAccessor, IGlobalAppSettingsSnapshot appSettingsSnapshot, GlobalAppSettings globalAppSettings)
    {
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _appSettingsSnapshot = appSettingsSnapshot;
        _globalAppSettings = globalAppSettings;
    }

    [HttpGet]
    [Route("")]
    public ScreenshotsSettingsViewModel GetScreenshotsSettings(CancellationToken cancellationToken)
    {
        var appSettings = _globalAppSettings.GetSnapshot();
        // The snapshot is taken first, but the authorization assertion runs before any screenshot
        // value is read from it.
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageSettings);

        var screenshotsSettings = appSettings.GetScreenshotsSettings();

        // Under OpenIdConnect, KeepDays and Dir stay null, so the caller sees only whether
        // screenshots are enabled.
        return appSettings.AuthenticationType() == "OpenIdConnect" ?
                new ScreenshotsSettingsViewModel
                {
                    Enabled = screenshotsSettings.Enabled,
                } :
                new ScreenshotsSettingsViewModel
                {
                    Enabled = screenshotsSettings.Enabled,
                    KeepDays = screenshotsSettings.KeepDays,
                    Dir = screenshotsSettings.Dir,
                };
    }

    [HttpPost]
    [Route("")]
    public async Task SaveScreenshotsSettings(bool screenshotsEnabled, string? path, bool isPathDefault, int? daysLimitValue)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageSettings);

        // Under OpenIdConnect the request completes without storing anything.
        if (_appSettingsSnapshot.AuthenticationType() != "OpenIdConnect")
        {
            if (screenshotsEnabled == true)
            {
                using IGlobalAppSettingsUpdater updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync();

                // Enabling writes a whole settings record. A default path is stored as a null Dir,
                // KeepDays is cleared to null, and the days limit is stored as sent, null
                // included.
                updater.SetScreenshotsSettings(new ScreenshotsSettings
                (
                    Enabled: screenshotsEnabled,
                    Dir: (isPathDefault) ? null : path,
                    KeepDays: null,
                    DaysLimitValue: daysLimitValue,
                    IsImportant: true
                ));

                // The change is persisted by this commit, and the using declaration disposes the
                // updater when the block ends.
                await updater.CommitAsync();
            }

            else
            {
                using IGlobalAppSettingsUpdater updater = 
                    await _globalAppSettings.GetUpdaterForGlobalScopeAsync();

                // Disabling sets only the enabled flag through its own setter, so the path,
                // default-path and day-limit arguments are ignored.
                updater.SetScreenshotsEnabled(screenshotsEnabled);

                await updater.CommitAsync();
            }
        }
    }
}
