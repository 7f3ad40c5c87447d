/*
 * Handles the database side of user management: email change, directory refresh and deactivation
 * are handed straight to userDao, while two cleanup methods each open their own unit of work,
 * issue bulk deletes and commit once at the end. The operation checks load every user through a
 * new UserDao inside a short-lived unit of work and then compare the users passed in against that
 * list. CreateUserSource only builds a ManicTimeUser from its arguments and touches no database.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using Oblatix.ManicTime.Server.BusinessLogic.Settings;
using Oblatix.ManicTime.Server.Database;
using Oblatix.ManicTime.Server.Database.ContextModel;
using Oblatix.ManicTime.Server.Database.Mapping;
using Oblatix.ManicTime.Shared.Settings;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Shared.Util;
using Microsoft.EntityFrameworkCore;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    public async Task ChangeUserEmailAsync(int userId, string? email, CancellationToken cancellationToken)
    {
        await userDao.ChangeUserEmailAsync(userId, email, cancellationToken);
    }

    [SupportedOSPlatform("windows")]
    private async Task UpdateUserDetailsFromActiveDirectoryAsync(ServerUser user, CancellationToken cancellationToken)
    {
        await userDao.UpdateUserDetailsFromActiveDirectoryAsync(user, cancellationToken);
    }

    private async Task DeleteCustomWorkTimeSettingsAsync(int userId, CancellationToken cancellationToken)
    {
        using IDatabaseUnitOfWork databaseUnitOfWork = await databaseUnitOfWorkFactory.SetupAsync(cancellationToken);

        // Runs for every year from 1 to 9999 and issues one bulk delete per year, so a single call
        // sends 9999 delete statements within one unit of work.
        for (int year = DateTime.MinValue.Year; year <= DateTime.MaxValue.Year; year++)
        {
            // Takes the month, day and time parts from DateTime.MinValue, so for 2024 this gives
            // 2024-01-01 00:00:00.000 with the same Kind as MinValue.
            DateTime yearMin = new(year, DateTime.MinValue.Month, DateTime.MinValue.Day, DateTime.MinValue.Hour,
                DateTime.MinValue.Minute, DateTime.MinValue.Second, DateTime.MinValue.Millisecond,
                DateTime.MinValue.Kind);

            // Takes the parts from DateTime.MaxValue, so for 2024 this gives 2024-12-31
            // 23:59:59.999; ticks below one millisecond are not carried over.
            DateTime yearMax = new(year, DateTime.MaxValue.Month, DateTime.MaxValue.Day, DateTime.MaxValue.Hour,
                DateTime.MaxValue.Minute, DateTime.MaxValue.Second, DateTime.MaxValue.Millisecond,
                DateTime.MaxValue.Kind);

            DateTimeInterval interval = new(yearMin, yearMax);

            IQueryable<WorkTimeSettingsContext> workTimeSettingsContexts =
                databaseUnitOfWork.Database.UserSpecificWorkTimeSettings.Where(u =>
                    u.SettingsKey == WorkTimeSettings.SettingsKey &&
                    u.UserId == userId).Include(u => u.SessionVersion);
            // Converting both ends to their stored column form lets the next query compare each
            // column. Only settings whose saved span equals this exact whole-year interval in
            // type, UTC value and both offsets are matched.
            DateTimeIntervalContext startTimeInterval = interval.Start.ToDateTimeIntervalContext();
            DateTimeIntervalContext endTimeInterval = interval.End.ToDateTimeIntervalContext();

            IQueryable<WorkTimeSettingsContext> timeSpec =
            workTimeSettingsContexts.Where(c =>
                c.TimeSpan.Start.DateTime_type == startTimeInterval.DateTime_type &&
                c.TimeSpan.Start.DateTime_utc == startTimeInterval.DateTime_utc &&
                c.TimeSpan.Start.DateTime_visualUTCOffset == startTimeInterval.DateTime_visualUTCOffset &&
                c.TimeSpan.Start.DateTime_visualUTCOffsetBefore == startTimeInterval.DateTime_visualUTCOffsetBefore &&
                c.TimeSpan.End.DateTime_type == endTimeInterval.DateTime_type &&
                c.TimeSpan.End.DateTime_utc == endTimeInterval.DateTime_utc &&
                c.TimeSpan.End.DateTime_visualUTCOffset == endTimeInterval.DateTime_visualUTCOffset &&
                c.TimeSpan.End.DateTime_visualUTCOffsetBefore == endTimeInterval.DateTime_visualUTCOffsetBefore);

            // For the all-users key, only rows whose own DateTime_utc equals DateTime.MinValue are
            // removed; for any other user, every matching row is removed.
            IQueryable<WorkTimeSettingsContext> settingToDelete = userId == DefaultSettingsReader.UserSpecific.KeyForAllUsers ?
                timeSpec.Where(c => c.DateTime_utc == DateTime.MinValue) :
                timeSpec;

            using (CollectionTelemetry.EnterScopeIfEnabled(nameof(settingToDelete)))
            {
                // ExecuteDeleteAsync runs straight against the database without loading or
                // tracking entities, and the telemetry scope wraps each year's delete.
                await settingToDelete.ExecuteDeleteAsync(cancellationToken);
            }
        }

        // Committed once, after all years have been processed.
        await databaseUnitOfWork.CommitAsync(cancellationToken);
    }

    private async Task DeleteUserTimelinesAsync(int userId, CancellationToken cancellationToken)
    {
        using IDatabaseUnitOfWork databaseUnitOfWork = await databaseUnitOfWorkFactory.SetupAsync(cancellationToken);

        IQueryable<UserTimelineContext> databaseUserTimelines =
            databaseUnitOfWork.Database.UserTimelines;

        databaseUserTimelines = databaseUserTimelines.Where(u => u.UserId == userId);

        using (CollectionTelemetry.EnterScopeIfEnabled(nameof(databaseUserTimelines)))
        {
            // ToArray loads the user-timeline rows before the loop, so the read has finished
            // before each delete runs. Only the linked Timelines rows are deleted, one statement
            // per row.
            foreach (UserTimelineContext databaseUserTimeline in
                     databaseUserTimelines.ToArray())
            {
                await databaseUnitOfWork.Database.Timelines.Where(t => t.TimelineId == databaseUserTimeline.TimelineId)
                    .ExecuteDeleteAsync(cancellationToken);
            }
        }
        await databaseUnitOfWork.CommitAsync(cancellationToken);
    }


    public IUserSource CreateUserSource(string username, string? displayName = null, string? password = null,
        string? token = null, string? cookieSecret = null, string? lockSecret = null,
        string? passwordResetSecret = null)
    {
        return new ManicTimeUser(username, displayName, password, token, cookieSecret, lockSecret, passwordResetSecret);
    }

    public async Task<ServerUser> DeactivateAsync(ServerUser serverUser, CancellationToken cancellationToken)
    {
        return await userDao.DeactivateAsync(serverUser, cancellationToken);
    }

    #region login filter implementation

    public async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllowedOperationsAsync(
        IEnumerable<ServerUser> users,
        int currentUserId,
        CancellationToken cancellationToken = default)
    {
        // Loads the full user list on every call, whatever is passed in.
        List<ServerUser> allUsers = await databaseUnitOfWorkFactory.UseAsync(async unitOfWork =>
            await new UserDao(unitOfWork).GetUsersAsync(cancellationToken), cancellationToken);

        Dictionary<int, IReadOnlySet<ServerUserOperation>> filteredUsers = [];
        // A user passed in whose UserId is not in the database is left out of the result. Every
        // user that is found gets all four operations. A repeated UserId in users makes
        // Dictionary.Add throw.
        foreach (ServerUser user in users)
        {
            if (allUsers.FirstOrDefault(u => u.UserId == user.UserId) is {} serverUser)
                filteredUsers.Add(serverUser.UserId, new HashSet<ServerUserOperation>
                {
                    ServerUserOperation.View,
                    ServerUserOperation.Compare,
                    ServerUserOperation.Edit,
                    ServerUserOperation.Delete
                });
        }


        return filteredUsers;
    }


    public async Task<bool> CheckAllowedOperationsAsync(ServerUser user, int currentUserId, ServerUserOperation serverUserOperation,
        CancellationToken cancellationToken = default)
    {
        List<ServerUser> allUsers = await databaseUnitOfWorkFactory.UseAsync(async unitOfWork =>
            await new UserDao(unitOfWork).GetUsersAsync(cancellationToken), cancellationToken);

        // Uses ServerUser equality rather than a UserId match, so the result depends on how
        // ServerUser defines Equals.
        return allUsers.Contains(user);
    }

    #endregion
}
