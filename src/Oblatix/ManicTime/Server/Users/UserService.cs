/*
 * Manages server user accounts. Deleting a user removes their timeline, leave, settings,
 * assignment, team, notification and tag data, and finally the user row, all inside one
 * transaction. For Windows users, it refreshes display names and emails from Active Directory and
 * rewrites stored usernames that no longer match the directory. Creating a user adds the row with
 * the global default settings, places it in teams and gives it a default annual leave allowance.
 * The fields hold constructor-injected dependencies, except the license loader, which is resolved
 * from the service provider at construction.
 */
using Autofac;
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.LeaveOfAbsence.Calculations;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Notifications;
using Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;
using Oblatix.ManicTime.Server.Database;
using Oblatix.ManicTime.Server.Resources;
using Oblatix.ManicTime.Server.Screenshots;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.AsyncHelpers;
using Oblatix.ManicTime.Shared.General;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;
using Oblatix.ManicTime.Shared.Screenshots;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;

namespace Oblatix.ManicTime.Server.Users;

using Identity = (ServerUserType, string);

public partial class UserService(
    IUserDatabase userDatabase,
    ServerRoleDatabase serverRoleDatabase,
    TeamDatabase teamDatabase,
    LeaveService leaveService,
    LeaveTypeDatabase leaveTypeDatabase,
    IWindowsUserFinder windowsUserFinder,
    ITimelineService timelineService,
    PasswordHasher passwordHasher,
    ScreenshotsDiagnosticsService screenshotsDiagnosticsService,
    GlobalAppSettings globalAppSettings,
    ILogger<UserService> logger,
    TokenGenerator tokenGenerator,
    IUserContextScopeFactory userContextScopeFactory,
    IMultitenancySettings multitenancySettings,
    NotificationService notificationService,
    IServiceProvider serviceProvider,
    TagCombinationListDatabase tagCombinationListDatabase,
    AnnualLeaveDatabase annualLeaveDatabase,
    AssignmentUpdaterFactory assignmentUpdaterFactory,
    TimeProvider timeProvider,
    IUserDao userDao,
    IDatabaseUnitOfWorkFactory databaseUnitOfWorkFactory) : IUserService
{
    public bool CanEditUsers => true;

    private readonly ILogger<UserService> _logger = logger;
    private readonly TokenGenerator _tokenGenerator = tokenGenerator;
    /// <summary>
    /// Keyed by user type and key, so creation is serialised per account.
    /// </summary>
    private readonly AsyncLockWithKey _getOrCreateUserLock = new AsyncLockWithKey(true);
    private readonly ServerRoleDatabase _serverRoleDatabase = serverRoleDatabase;
    private readonly IUserContextScopeFactory _userContextScopeFactory = userContextScopeFactory;
    private readonly TeamDatabase _teamDatabase = teamDatabase;
    private readonly LeaveService _leaveService = leaveService;
    private readonly LeaveTypeDatabase _leaveTypeDatabase = leaveTypeDatabase;
    private readonly IWindowsUserFinder _windowsUserFinder = windowsUserFinder;
    private readonly ITimelineService _timelineService = timelineService;
    private readonly ScreenshotsDiagnosticsService _screenshotsDiagnosticsService = screenshotsDiagnosticsService;
    private readonly IMultitenancySettings _multitenancySettings = multitenancySettings;
    private readonly NotificationService _notificationService = notificationService;
    private readonly PasswordHasher _passwordHasher = passwordHasher;
    private readonly TagCombinationListDatabase _tagCombinationListDatabase = tagCombinationListDatabase;
    private readonly AnnualLeaveDatabase _annualLeaveDatabase = annualLeaveDatabase;
    private readonly AssignmentUpdaterFactory _assignmentUpdaterFactory = assignmentUpdaterFactory;
    private readonly GlobalAppSettings _globalAppSettings = globalAppSettings;
    private readonly IUserDatabase _userDatabase = userDatabase;
    private readonly TimeProvider _timeProvider = timeProvider;
    /// <summary>
    /// GetRequiredService throws if LicenseLoader is not registered, so constructing this service
    /// fails outright rather than leaving the field null.
    /// </summary>
    private readonly LicenseLoader _licenseReader = serviceProvider.GetRequiredService<LicenseLoader>();

    public async Task DeleteAsync(int userId, CancellationToken cancellationToken)
    {
        // Every deletion below runs before ConfirmAsync, so confirmation is reached only if all
        // steps complete; an exception skips it and the using disposes the unconfirmed
        // transaction.
        using var transaction = await _teamDatabase.TransactionManager.BeginTransactionAsync(cancellationToken);

        // This call receives no cancellation token, so it cannot be cancelled.
        await _timelineService.DeleteAsync(userId);

        await _annualLeaveDatabase.DeleteByUserIdAsync(userId, cancellationToken);
        await _leaveService.DeleteAllForUserAsync(userId, cancellationToken);
        await _globalAppSettings.GetGroupCategoryUpdateSwitchPerUser().DeleteAllAsync(userId, cancellationToken);
        await _globalAppSettings.GetLeaveAccrualRuleReconciliationDatabase().DeleteByUserIdAsync(userId, cancellationToken);
        await _globalAppSettings.GetLeaveBalanceAdjustmentModeDatabase().DeleteByUserIdAsync(userId, cancellationToken);
        await _annualLeaveDatabase.DeleteByUserIdAsync(userId, cancellationToken);
        // Assignments are deleted through the per-user updater that the factory returns for this
        // user id.
        await _assignmentUpdaterFactory.GetOrCreate(userId, cancellationToken).DeleteAllAssignmentsAsync(cancellationToken);

        // Removing the user's team rows comes before the primary-team change for the same user.
        await _teamDatabase.DeleteAllForUserAsync(userId, cancellationToken);
        await _teamDatabase.ChangePrimaryTeamByUserAsync(userId, cancellationToken);

        await _notificationService.DeleteAllForUser(userId, cancellationToken);
        await tagCombinationListDatabase.DeleteForUserAsync(userId, cancellationToken);

        // The user row goes last, after all data keyed by its id has been removed.
        await _userDatabase.DeleteAsync(userId, cancellationToken);

        await transaction.ConfirmAsync(cancellationToken);
    }

    /// <summary>
    /// The attribute makes the platform analyzer warn callers that may run on non-Windows systems.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public async Task UpdateUserDetailsFromActiveDirectoryAsync(IEnumerable<ServerUser> users, CancellationToken cancellationToken)
    {
        // Users are handled in groups of up to 100, for example 250 users gives 100, 100 and 50.
        // Within a group, all directory lookups finish before any database write starts.
        foreach (var userBatch in users.Batch(100))
        {
            foreach (var user in userBatch)
            {
                var (displayName, email) = await _windowsUserFinder.GetUserDetailsFromActiveDirectoryAsync(user.Username, cancellationToken);

                // A null from the directory leaves the current value in place, and that current
                // value is what gets saved below.
                if (displayName != null)
                    user.DisplayName = displayName;

                if (email != null)
                    user.Email = email;
            }

            foreach (var user in userBatch)
            {
                // Both fields are written for every user in the batch, whether or not the lookup
                // changed them.
                await _userDatabase.UpdateWindowsUserAsync(
                    user.UserId,
                    user.DisplayName,
                    user.Email,
                    cancellationToken);
            }
        }

        // This is logged once, after every batch has been written.
        _logger.LogInformation("Updating user details from AD: finished.");
    }

    [SupportedOSPlatform("windows")]
    public async Task RenameDuplicateUsernamesAsync(CancellationToken cancellationToken)
    {
        var allUsers = await _userDatabase.GetAllAsync(cancellationToken);

        // Only users of type WindowsUser are considered; other user types are never renamed.
        foreach (var windowsUser in allUsers.OfType<WindowsUser>())
        {
            var user = _windowsUserFinder.FindByUsername(windowsUser.Username);
            if (user == null)
            {
                // If the finder cannot resolve a user, the stored username stays unchanged.
                continue;
            }

            string existingUsername;
            try
            {
                // For AD machines the name comes from the Windows identity; otherwise it is the
                // user principal name. Any exception here, including a null dereference, skips
                // only this user, so the loop goes on.
                existingUsername = user.IsADMachine
                    ? user.WindowsUserIdentity!.Name
                    : user.UserPrincipal!.UserPrincipalName;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to determine username for user '{Username}'. They have been skipped from the renaming.", windowsUser.Username);
                continue;
            }

            // The comparison is ordinal and ignores case, so stored "alice" against directory
            // "ALICE" causes no save.
            if (!string.Equals(Username.New(existingUsername), windowsUser.Username, StringComparison.OrdinalIgnoreCase))
            {
                // The full user is re-read so that Update keeps its display name and key and
                // changes only the username.
                var serverUser = await _userDatabase.GetUserAsync(windowsUser.UserId, cancellationToken);
                await _userDatabase.SaveAsync(
                    serverUser!.Update(Username.New(existingUsername), serverUser.DisplayName, serverUser.UserKey, null),
                    cancellationToken);
            }
        }
    }


    /// <summary>
    /// Creates user, but does not activate user account nor send email.
    /// It needs to be activated by user, who received email.
    /// </summary>
    public async Task<ServerUser> CreateUserAsync(IUserSource manicTimeUser, CancellationToken cancellationToken)
    {
        // Debug.Assert checks only in debug builds; release builds go on with a null username.
        System.Diagnostics.Debug.Assert(manicTimeUser.Username.Value != null);

        // The global default JSON settings are read first and passed to the new user row.
        var user = await _userDatabase.AddUserAsync(
            manicTimeUser,
            await _globalAppSettings.GetUserJSONSettingsDatabase().GetGlobalDefaultsAsync(),
            cancellationToken);

        // The automatic team is set before the explicit assignment to the logged-in user's primary
        // team below.
        await _teamDatabase.SetAutomaticTeamForUserAsync(user.UserId, cancellationToken);

        // if logged in user does not have permissions to view or edit all user teams,
        // we still grant the the rights for this user.
        await _teamDatabase.AssignUserToTeamAsync(
            user.UserId,
            (await _teamDatabase.GetPrimaryTeamByUserAsync(_userContextScopeFactory.LoggedInUserId, cancellationToken)).TeamId,
            false,
            cancellationToken);

        // The default annual allowance is created for the new user id only after the team setup is
        // done.
        await leaveService.CreateEmployeeDefaultAnnualAllowanceAsync(user.UserId);

        // The diagnostics service is told of the new account by its user type and username pair.
        screenshotsDiagnosticsService.OnUserAdded(new Identity(manicTimeUser.UserType, manicTimeUser.Username.Value));

        return user;
    }

}
