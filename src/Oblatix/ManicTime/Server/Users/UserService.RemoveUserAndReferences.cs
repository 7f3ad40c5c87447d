/*
 * Deletes a server user's data across the server's stores, then deletes the user record itself.
 * RemoveAllUserReferences awaits each step before starting the next. It removes timelines first,
 * then runs a block under a user context built for this user with an unset token. After that it
 * handles team membership, work-time settings, screenshots, per-user settings and assignments. How
 * assignments are removed depends on the multitenancy setting.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Screenshots;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Settings;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task RemoveAllUserReferences(ServerUser user, CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task("UserService.RemoveAllUserReferences");
            await DeleteUserTimelinesAsync(user.UserId, cancellationToken).ConfigureAwait(false);
            // Server roles, leave, notifications, annual leave and tenant data are removed while
            // this user context is active; the timeline deletion above and every step after this
            // block run outside it.
            using (_userContextScopeFactory.Create(new UserContext(user, AuthorizationToken.NotSet, SettingsScopes.User(user.UserId))))
            {
                await _serverRoleDatabase.RemoveUserFromAllServerRolesAsync(user.UserId, cancellationToken);

                await _leaveService.DeleteAllForUserAsync(user.UserId, cancellationToken);

                await _notificationService.DeleteAllForUser(user.UserId, cancellationToken);

                {
                    // All annual leave records are loaded and filtered in memory by user id;
                    // ToArray fixes the list before records are deleted from the same store.
                    var leaves = (await _annualLeaveDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
                        .Where(leave => leave.UserId == user.UserId)
                        .ToArray();
                    foreach (var leave in leaves)
                    {
                        await _annualLeaveDatabase.DeleteAsync(leave.Id, CancellationToken.None).ConfigureAwait(false);
                    }
                }
                // With multitenancy on, leave types, tag combination lists and every assignment
                // for the tenant are deleted, not only this user's; DeleteAll takes the place of
                // the per-user assignment filter used further down.
                if (_multitenancySettings.Enabled)
                {
                    await _leaveTypeDatabase.DeleteAllForTenantAsync(cancellationToken).ConfigureAwait(false);
                    await _tagCombinationListDatabase.DeleteAllForTenantAsync(cancellationToken).ConfigureAwait(false);

                    using var assignmentUpdater = await _assignmentUpdaterFactory.CreateAsync(cancellationToken).ConfigureAwait(false);
                    assignmentUpdater.DeleteAll();
                    await assignmentUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
                }
            }

            var teams = await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
            foreach (var team in teams)
            {
                // Only teams that contain the user are rewritten, each saved with that member
                // removed.
                if (team.Members.Any(member => member.UserId == user.UserId))
                {
                    await _teamDatabase.SaveAsync(team.RemoveMember(user.UserId), cancellationToken).ConfigureAwait(false);
                }
            }

            await DeleteCustomWorkTimeSettingsAsync(user.UserId, cancellationToken).ConfigureAwait(false);

            await _screenshotsDiagnosticsService.DeleteScreenshotsForUserAsync(user.UserId.ToString(), cancellationToken).ConfigureAwait(false);

            {
                // The updater is limited to the user's settings scope, so deleting every root key
                // clears only this user's settings; email report cleanup also runs before the
                // single commit.
                using var settingsEditor = await _globalAppSettings
                    .GetUpdaterAsync(new[] { SettingsScopes.User(user.UserId) }, null, cancellationToken)
                    .ConfigureAwait(false);
                var keys = settingsEditor.GetAllRootKeys();
                foreach (var key in keys)
                {
                    settingsEditor.Delete(key);
                }
                settingsEditor.CollectUserEmailReportGarbage(user.UserId, _logger, _timeProvider);
                await settingsEditor.CommitAsync(cancellationToken).ConfigureAwait(false);
            }

            // Without multitenancy, only assignments whose UserId matches are removed.
            if (!_multitenancySettings.Enabled)
            {
                using var assignmentUpdater = await _assignmentUpdaterFactory.CreateAsync(cancellationToken).ConfigureAwait(false);
                assignmentUpdater.DeleteRange(assignment => assignment.UserId == user.UserId);
                await assignmentUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
            }

            // The user record is deleted last, so an exception in any earlier step leaves it in
            // place.
            await _userDatabase.DeleteAsync(user.UserId, cancellationToken).ConfigureAwait(false);
        }
    }
}
