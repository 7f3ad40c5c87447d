/*
 * Tests IUserService directly rather than over HTTP. Through IAsyncLifetime, each test gets one
 * server host and one DI scope. InitializeAsync resolves the service, takes the only stored user
 * as the administrator and makes it the current user, so service calls run with administrator
 * rights. DisposeAsync releases the scope before the factory. Tests seed data through the database
 * services, call service methods, then read state back through the same scope, signing in over
 * HTTP where a test shows who can log in.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.Database;
using Oblatix.ManicTime.Server.Database.ContextModel;
using Oblatix.ManicTime.Server.Database.Mapping;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Settings;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Server.Tests;

public sealed class UserServiceTests : IAsyncLifetime
{
    /// <summary>
    /// xUnit makes a new class instance per test, so each test gets its own factory and data
    /// directory.
    /// </summary>
    private readonly ServerFactory _factory = new();
    private IServiceScope _scope = null!;
    private IUserService _users = null!;
    private ServerUser _administrator = null!;

    public async Task InitializeAsync()
    {
        _scope = _factory.Services.CreateScope();
        _users = Get<IUserService>();
        // Single() relies on a fresh server holding only the administrator it creates at startup.
        _administrator = (await Get<IUserDatabase>().GetAsync(UserDatabaseQuery.All, default)).Single();
        // Makes the administrator the current user with administrator authorization before any
        // service call in the test.
        Get<IUserContextScopeFactory>().Create(new UserContext(_administrator, AuthorizationToken.Administrator));
    }

    public async Task DisposeAsync()
    {
        // The scope's services come from the factory's provider, so the scope is released before
        // the factory.
        _scope.Dispose();
        await _factory.DisposeAsync();
    }

    [Fact]
    public async Task Password_reset_lock_and_unlock_decide_who_signs_in()
    {
        await AddUserAsync("ann");
        var client = _factory.CreateClient();

        // Forgetting a password needs a PasswordResetDate and matches "Ann" to the stored "ann"
        // regardless of case. The stored secret is encrypted, which is why it is decrypted for the
        // check.
        var forgotten = await _users.ForgetPasswordAsync(new ManicTimeUser("Ann", passwordResetSecret: "reset") { PasswordResetDate = DateTime.UtcNow });
        Assert.Equal("reset", TripleDesCipher.Decrypt(forgotten!.PasswordResetSecret!));
        // A reset with the wrong secret returns null. The matching secret sets the new password
        // and token, shown by signing in and getting token-1 back.
        Assert.Null(await _users.ResetPasswordAsync(new ManicTimeUser("ann", null, "new", "token-1", "cookie", passwordResetSecret: "wrong"), default));
        Assert.NotNull(await _users.ResetPasswordAsync(new ManicTimeUser("ann", null, "new", "token-1", "cookie", passwordResetSecret: "reset"), default));
        Assert.Equal("token-1", await SignInAsync(client, "ann", "new"));

        // The hard reset needs no secret and still replaces both the password and the token.
        await _users.ResetPasswordHardAsync(new ManicTimeUser("ann", null, "hard", "token-2", "cookie"), default);
        Assert.Equal("token-2", await SignInAsync(client, "ann", "hard"));

        // Locking blocks sign-in even with the correct password. Unlocking needs the matching lock
        // secret and then sets the new password and token.
        await _users.LockUserAsync(new ManicTimeUser("ann", lockSecret: "lock"));
        Assert.Null(await SignInAsync(client, "ann", "hard"));
        Assert.Null(await _users.UnlockUserAsync(new ManicTimeUser("ann", null, "open", "token-3", "cookie", lockSecret: "wrong"), default));
        await _users.UnlockUserAsync(new ManicTimeUser("ann", null, "open", "token-3", "cookie", lockSecret: "lock"), default);
        Assert.Equal("token-3", await SignInAsync(client, "ann", "open"));
    }

    [Fact]
    public async Task Password_calls_check_their_arguments_and_expired_resets_are_removed()
    {
        // Each call lacks something its successful form above supplies. Forget lacks a reset date,
        // reset and unlock lack a new password and token, and lock lacks a lock secret.
        await Assert.ThrowsAsync<ArgumentException>(() => _users.ForgetPasswordAsync(new ManicTimeUser("ann", passwordResetSecret: "reset")));
        await Assert.ThrowsAsync<ArgumentException>(() => _users.ResetPasswordAsync(new ManicTimeUser("ann", passwordResetSecret: "reset"), default));
        await Assert.ThrowsAsync<ArgumentException>(() => _users.LockUserAsync(new ManicTimeUser("ann")));
        await Assert.ThrowsAsync<ArgumentException>(() => _users.UnlockUserAsync(new ManicTimeUser("ann", lockSecret: "lock"), default));
        // With valid arguments, an unknown username gives null rather than an exception.
        Assert.Null(await _users.ForgetPasswordAsync(new ManicTimeUser("nobody", passwordResetSecret: "reset") { PasswordResetDate = DateTime.UtcNow }));

        // `with` makes a copy of the saved record, so the reset fields reach the database only
        // through the SaveAsync calls below.
        var old = await AddUserAsync("old") with { PasswordResetSecret = "s", PasswordResetDate = DateTime.UtcNow.AddDays(-2) };
        var recent = await AddUserAsync("recent") with { PasswordResetSecret = "s", PasswordResetDate = DateTime.UtcNow.AddHours(-2) };
        await Get<IUserDatabase>().SaveAsync(old, default);
        await Get<IUserDatabase>().SaveAsync(recent, default);

        // Traced: the two-day-old reset is removed and the two-hour-old one is kept, so the expiry
        // age lies between those two.
        await _users.RemoveAllExpiredPasswordResetsAsync();

        Assert.Null((await FindAsync(old.UserId))!.PasswordResetSecret);
        Assert.Equal("s", (await FindAsync(recent.UserId))!.PasswordResetSecret);
    }

    [Fact]
    public async Task Get_or_create_finds_renames_refuses_and_archives_beyond_the_licence()
    {
        // The padding is trimmed, and the existing administrator is found despite the case
        // difference. Its stored username becomes the given "ADMIN".
        var existing = await _users.GetOrCreateUserAsync(new ManicTimeUser(" ADMIN "), default);
        Assert.True(existing.AlreadyExisted);
        Assert.Equal("ADMIN", existing.ServerUser.Username);
        // GetAsync also finds the user by a name in a different case.
        Assert.Equal(existing.ServerUser, await _users.GetAsync(new ManicTimeUser("admin")));

        // A plain source for a user that does not exist is refused; only a source type such as
        // InvitedUser may be created.
        await Assert.ThrowsAsync<UserNotFoundException>(() => _users.GetOrCreateUserAsync(new ManicTimeUser("nobody"), default));

        // The licence limit is already reached with only the administrator, so the user created
        // next is stored archived.
        Assert.False(await _users.IsUserCountBelowLicenseLimitAsync(default));
        var created = await _users.GetOrCreateUserAsync(new InvitedUser("bob"), default);
        Assert.False(created.AlreadyExisted);
        Assert.True(created.ServerUser.IsArchived);
    }

    [Fact]
    public async Task Created_user_joins_the_automatic_and_the_creators_team_with_an_allowance()
    {
        var teams = Get<TeamDatabase>();
        // One automatic team, plus one team the administrator belongs to and has as its primary
        // team. A user created by the administrator should join both.
        var automatic = await teams.SaveAsync(new Team { Name = "Everyone", IsAutomatic = true }, default);
        var own = await teams.SaveAsync(new Team { Name = "Own" }.AddMember(_administrator.UserId, true), default);
        await _users.SetPrimaryTeamAsync(_administrator.UserId, own.TeamId, default);

        var user = await _users.CreateUserAsync(_users.CreateUserSource("Bob", "Bob B", lockSecret: "invite"), default);

        // UserKey is the lower-cased username. The lock secret is stored encrypted and leaves the
        // new user locked.
        Assert.Equal(("Bob", "bob", "Bob B", "invite"), (user.Username, user.UserKey, user.DisplayName, TripleDesCipher.Decrypt(user.LockSecret!)));
        var memberships = (await teams.GetAllAsync(default)).Where(team => team.Members.Any(member => member.UserId == user.UserId));
        Assert.Equal([automatic.TeamId, own.TeamId], memberships.Select(team => team.TeamId).Order());
        // An annual-leave allowance row for the current year is also created for the new user.
        Assert.Single(await Get<AnnualLeaveDatabase>().GetAllAsync(default), leave => leave.UserId == user.UserId && leave.Year == DateTime.UtcNow.Year);
    }

    [Fact]
    public async Task Delete_marks_the_user_deleted_and_removes_its_work_times_and_timelines()
    {
        var user = await AddUserAsync("ann");
        var database = Get<ServerDbContext>();
        database.Timelines.Add(new TimelineContext { TimelineKey = "ann-timeline", OwnerId = user.UserId });
        await database.SaveChangesAsync();
        await SetCustomWorkTimesAsync(new CustomWorkTime(user.UserId, 6), new CustomWorkTime(_administrator.UserId, 8));

        // Delete only marks the user: the row stays with Deleted set and is visible only when
        // IncludeMarkedAsDeleted is set.
        await _users.Delete(user.UserId, default);

        Assert.True((await Get<IUserDatabase>().GetAsync(UserDatabaseQuery.All.WithUserIds(user.UserId) with { IncludeMarkedAsDeleted = true }, default)).Single().Deleted);
        Assert.Empty(await database.Timelines.ToArrayAsync());
        // Only the deleted user's custom work time is removed from the global settings; the
        // administrator's entry stays.
        Assert.Equal([new CustomWorkTime(_administrator.UserId, 8)], Get<GlobalAppSettings>().GetSnapshot().GetWorkTimeCustomWorkTime());
    }

    [Fact]
    public async Task DeleteAsync_removes_the_user_and_its_rows_or_nothing_when_a_step_fails()
    {
        var user = await AddUserAsync("ann");
        var database = Get<ServerDbContext>();
        database.Timelines.Add(new TimelineContext { TimelineKey = "ann-timeline", OwnerId = user.UserId });
        database.AnnualLeaves.Add(new AnnualLeave { UserId = user.UserId, Year = 2026 });
        await database.SaveChangesAsync();
        // This context is shared with the service through the scope. Clearing it makes later reads
        // and the service's own changes work from database state, not entities still tracked from
        // the seeding.
        database.ChangeTracker.Clear();
        var team = await Get<TeamDatabase>().SaveAsync(new Team { Name = "Sales" }.AddMember(user.UserId, false), default);
        await _users.SetPrimaryTeamAsync(user.UserId, team.TeamId, default);
        using (var updater = await Get<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync())
        {
            updater.Set($"groupCategoryUpdateSwitchPerUser.{user.UserId}", true);
            await updater.CommitAsync();
        }
        // A directory at Global.json.tmp in the settings folder blocks the settings write, so
        // DeleteAsync fails at its settings step.
        var blockedWrite = Directory.CreateDirectory(Path.Combine(_factory.DataDir, "Settings", "Global.json.tmp"));

        await Assert.ThrowsAnyAsync<Exception>(() => _users.DeleteAsync(user.UserId, default));
        // After the failure the user, timeline, leave row, membership and primary team are all
        // still present, so the database steps did not persist either.
        Assert.NotNull(await FindAsync(user.UserId));
        Assert.Single(await database.Timelines.ToArrayAsync());
        Assert.Single(await database.AnnualLeaves.ToArrayAsync());
        Assert.Single(await database.TeamMembers.Where(member => member.UserId == user.UserId).ToArrayAsync());
        Assert.Equal(team.TeamId, (await Get<TeamDatabase>().GetPrimaryTeamByUserAsync(user.UserId, default))?.TeamId);

        // With the block removed, the same call succeeds. Unlike Delete, it removes the user row
        // itself.
        blockedWrite.Delete();
        await _users.DeleteAsync(user.UserId, default);
        Assert.Empty(await database.Timelines.ToArrayAsync());
        Assert.Empty(await database.AnnualLeaves.ToArrayAsync());
        Assert.Empty(await database.TeamMembers.Where(member => member.UserId == user.UserId).ToArrayAsync());
        Assert.Null(await Get<TeamDatabase>().GetPrimaryTeamByUserAsync(user.UserId, default));
        Assert.Null(await FindAsync(user.UserId));
    }

    [Fact]
    public async Task Removing_all_references_leaves_nothing_of_the_user()
    {
        var user = await AddUserAsync("ann");
        var database = Get<ServerDbContext>();
        // The timeline is owned by the administrator and linked to the user only through
        // UserTimelines, yet it is gone by the end of the test.
        var timeline = database.Timelines.Add(new TimelineContext { TimelineKey = "shared", OwnerId = _administrator.UserId }).Entity;
        await database.SaveChangesAsync();
        database.UserTimelines.Add(new UserTimelineContext { UserId = user.UserId, TimelineId = timeline.TimelineId });
        database.UserSpecificWorkTimeSettings.Add(new WorkTimeSettingsContext
        {
            SettingsKey = "WorkTime",
            UserId = user.UserId,
            TimeSpan = new() { Start = new DateTime(2026, 1, 1).ToDateTimeIntervalContext(), End = new DateTime(2026, 12, 31, 23, 59, 59, 999).ToDateTimeIntervalContext() },
        });
        await database.SaveChangesAsync();
        // Cleared for the same reason as in the test above, before the role, team and settings
        // changes go through other services.
        database.ChangeTracker.Clear();
        await Get<ServerRoleDatabase>().AddMembersAsync(new ResourceRoleKey(ResourceKey.Server, ServerRole.Administrator.ServerRoleId), default, user.UserId);
        await Get<TeamDatabase>().SaveAsync(new Team { Name = "Team" }.AddMember(user.UserId, false).AddMember(_administrator.UserId, false), default);
        // A user-scoped setting, so the last check can show that the user's settings scope ends up
        // empty.
        using (var updater = await Get<GlobalAppSettings>().GetUpdaterAsync([SettingsScopes.User(user.UserId)]))
        {
            updater.Set("theme", "dark");
            await updater.CommitAsync();
        }

        await _users.Delete(user.UserId, default);
        await _users.RemoveAllDeletedUserReferencesAsync();
        await _users.RemoveAllUserReferences((await Get<IUserDatabase>().GetAsync(UserDatabaseQuery.All with { IncludeMarkedAsDeleted = true }, default)).Single(u => u.UserId == user.UserId), default);

        Assert.Empty(await database.Users.Where(u => u.UserId == user.UserId).ToArrayAsync());
        Assert.Empty(await database.Timelines.ToArrayAsync());
        Assert.Empty(await database.UserSpecificWorkTimeSettings.ToArrayAsync());
        Assert.Empty(await database.ServerRoleMembers.Where(member => member.UserId == user.UserId).ToArrayAsync());
        // The shared team survives with the administrator as its only member.
        Assert.Equal([_administrator.UserId], (await Get<TeamDatabase>().GetAllAsync(default)).Single().Members.Select(member => member.UserId));
        using var userSettings = await Get<GlobalAppSettings>().GetUpdaterAsync([SettingsScopes.User(user.UserId)]);
        Assert.Empty(userSettings.GetAllRootKeys());
    }

    [Fact]
    public async Task Mail_error_is_kept_only_for_a_locked_ManicTime_user()
    {
        var active = await AddUserAsync("active");
        var invited = await Get<IUserDatabase>().SaveAsync((await AddUserAsync("invited")).Lock("secret"), default);
        // Three users: an active one, a locked one of the default type, and a locked one of
        // another user type keyed S-1.
        var windows = await Get<IUserDatabase>().SaveAsync(ServerUser.CreateNew("Windows", "S-1", "w", "W", null).Lock("secret"), default);

        // An unknown id gives ArgumentException. The other user type and an unlocked user give
        // InvalidOperationException. Only the locked default-type user accepts the mail error.
        await Assert.ThrowsAsync<ArgumentException>(() => _users.SetMailErrorAsync(999, "bounced", default));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _users.SetMailErrorAsync(windows.UserId, "bounced", default));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _users.SetMailErrorAsync(active.UserId, "bounced", default));
        await _users.SetMailErrorAsync(invited.UserId, "bounced", default);
        // Changing the email afterwards keeps the mail error, as the combined assert shows.
        await _users.ChangeUserEmailAsync(invited.UserId, "new@example.com", default);

        Assert.Equal(("bounced", "new@example.com"), ((await FindAsync(invited.UserId))!.MailError, (await FindAsync(invited.UserId))!.Email));
        // DeactivateAsync returns the user with IsArchived set.
        Assert.True((await _users.DeactivateAsync(active, default)).IsArchived);
    }

    [Fact]
    public async Task Duplicate_windows_usernames_are_renamed_and_stored_users_are_allowed()
    {
        var database = Get<IUserDatabase>();
        // Three usernames that differ only in case collide.
        foreach (var (key, name) in new[] { ("S-1", "Dom\\ann"), ("S-2", "dom\\ANN"), ("S-3", "DOM\\Ann") })
            await database.SaveAsync(ServerUser.CreateNew("Windows", key, name, name, null), default);

        await _users.RenameDuplicateUsernames(default);

        var windowsUsers = (await database.GetAllAsync(default)).OfType<WindowsUser>().OrderBy(user => user.UserKey);
        // Ordered by key: the first keeps its name, the second gets _old and the third _old1, so
        // suffixes count up from a bare _old.
        Assert.Equal(["Dom\\ann", "dom\\ANN_old", "DOM\\Ann_old1"], windowsUsers.Select(user => user.Username));

        var operations = await _users.GetAllowedOperationsAsync([_administrator], _administrator.UserId);
        // For the administrator viewing itself, the list holds View, Compare, Edit and Delete.
        // Archive is checked on its own with CheckAllowedOperationsAsync.
        Assert.Equal([ServerUserOperation.View, ServerUserOperation.Compare, ServerUserOperation.Edit, ServerUserOperation.Delete], operations[_administrator.UserId]);
        Assert.True(await _users.CheckAllowedOperationsAsync(_administrator, _administrator.UserId, ServerUserOperation.Archive));
        // A copy that differs only in Email fails the same check, so the check depends on more
        // than the user id.
        Assert.False(await _users.CheckAllowedOperationsAsync(_administrator with { Email = "changed" }, _administrator.UserId, ServerUserOperation.Archive));
    }

    /// <summary>
    /// Resolves from the test's one scope, so helpers and the service under test share the same
    /// scoped services, including the DbContext.
    /// </summary>
    private T Get<T>() where T : notnull => _scope.ServiceProvider.GetRequiredService<T>();

    private Task<ServerUser> AddUserAsync(string username) => TokenSignInTests.AddUserAsync(_factory, username, "password", username + "-token");

    /// <summary>
    /// Returns null when no row matches. Users marked as deleted are not requested here.
    /// </summary>
    private async Task<ServerUser?> FindAsync(int userId) => (await Get<IUserDatabase>().GetAsync(UserDatabaseQuery.All.WithUserIds(userId), default)).SingleOrDefault();

    private async Task SetCustomWorkTimesAsync(params CustomWorkTime[] customWorkTimes)
    {
        using var updater = await Get<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync();
        // Writes the whole custom work-time list in one commit, replacing what was stored.
        updater.SetWorkTimeCustomWorkTime([.. customWorkTimes]);
        await updater.CommitAsync();
    }

    /// <summary>
    /// Returns the token on 200 and null on any other status, so tests can assert who may sign in.
    /// </summary>
    private static async Task<string?> SignInAsync(HttpClient client, string username, string password)
    {
        var response = await client.PostAsync("/api/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "password",
            ["username"] = username,
            ["password"] = password,
        }));

        return response.StatusCode == HttpStatusCode.OK ? Newtonsoft.Json.Linq.JObject.Parse(await response.Content.ReadAsStringAsync())["token"]!.ToString() : null;
    }

    /// <summary>
    /// A source that is more than a plain ManicTime user, so get-or-create may create it.
    /// </summary>
    private sealed class InvitedUser(string username) : ManicTimeUser(username);
}
