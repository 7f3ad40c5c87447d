using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Screenshots.Settings;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Screenshots;

/// <summary>
/// Keeps the screenshot store in step with the users: logs new users, removes a user's screenshots.
/// </summary>
public class ScreenshotsDiagnosticsService(GlobalAppSettings globalAppSettings, ILogger<ScreenshotsDiagnosticsService> logger)
{
    public void OnUserAdded((ServerUserType UserType, string Username) identity)
    {
        logger.LogInformation("Screenshots: user {Username} ({UserType}) added", identity.Username, identity.UserType);
    }

    /// <summary>
    /// Deletes the user's folder under the screenshot folder (the data directory's Screenshots when
    /// none is set).
    /// </summary>
    public Task DeleteScreenshotsForUserAsync(string userId, CancellationToken cancellationToken)
    {
        var snapshot = globalAppSettings.GetSnapshot();
        var screenshotsDir = snapshot.GetScreenshotsSettings().Dir ?? Path.Combine(snapshot.DataDir(), "Screenshots");
        var userDir = Path.Combine(screenshotsDir, Path.GetFileName(userId));
        if (Directory.Exists(userDir))
        {
            Directory.Delete(userDir, recursive: true);
            logger.LogInformation("Screenshots of user {UserId} deleted", userId);
        }

        return Task.CompletedTask;
    }
}
