/*
 * Cleans up after a deleted user by id: first their custom working-time entries in app settings,
 * then every timeline they own.
 */
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

partial class UserService
{
    async Task RemoveAllUserReferencesAsync(ServerUser user, CancellationToken cancellationToken)
    {
        using (Profiler.Task())
        {
            await RemoveFromCustomWorkingTimesAsync(user.UserId, cancellationToken).ConfigureAwait(false);
            await RemoveFromTimelinesAsync(user.UserId, cancellationToken).ConfigureAwait(false);
        }
    }

    async Task RemoveFromCustomWorkingTimesAsync(int userId, CancellationToken cancellationToken)
    {
        var snapshot = _globalAppSettings.GetSnapshot();
        // When authentication is OpenIdConnect and multitenancy is enabled, the updater from
        // GetUpdaterAsync is used; otherwise edits go through the global-scope updater, which the
        // using block disposes.
        using (var updater = snapshot.AuthenticationType() == "OpenIdConnect" && snapshot.MultitenancyEnabled()
            ? await _globalAppSettings.GetUpdaterAsync()
            : await _globalAppSettings.GetUpdaterForGlobalScopeAsync())
        {
            var customWorkingTimes = updater.GetWorkTimeCustomWorkTime();
            var toDelete = customWorkingTimes.Where(c => c.UserId == userId).ToArray();
            // Settings are written and committed only when at least one entry matches, so a user
            // without custom times causes no commit.
            if (toDelete.Any())
            {
                customWorkingTimes.RemoveRange(toDelete);
                updater.SetWorkTimeCustomWorkTime(customWorkingTimes);
                await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
            }
        }
    }
    async Task RemoveFromTimelinesAsync(int userId, CancellationToken cancellationToken)
    {
        // The timeline list is fetched once and filtered lazily by owner; each owned timeline is
        // then deleted in turn with the reason DeleteUser.
        var timelines = (await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false)).Where(t => t.OwnerId == userId);
        foreach (var timeline in timelines)
        {
            await _timelineService.DeleteTimelineAsync(timeline.TimelineKey, "DeleteUser", cancellationToken: cancellationToken).ConfigureAwait(false);
        }
    }

}
