/*
 * Prepares the server at startup within one DI scope. It creates the data directory and the
 * database schema, then loads every user into the singleton user cache. When both administrator
 * settings are configured, it creates that administrator once and adds it to the server's
 * Administrator role. Running it again leaves an existing administrator, and its password,
 * untouched.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Shared.Users.Caching;

namespace Oblatix.ManicTime.Server.Database;

/// <summary>
/// Makes the database's schema, fills the user cache and adds the configured first administrator.
/// </summary>
public static class DatabaseSetup
{
    public static async Task SetupAsync(IServiceProvider services, IConfiguration configuration)
    {
        using var scope = services.CreateScope();
        // Done before the database is touched, so the database can be created inside the data
        // directory.
        Directory.CreateDirectory(scope.ServiceProvider.GetRequiredService<IGlobalAppSettingsSnapshot>().DataDir());
        var database = scope.ServiceProvider.GetRequiredService<ServerDbContext>();
        // Makes the schema only when the database has none; an existing database is not migrated.
        await database.Database.EnsureCreatedAsync();

        var userCache = scope.ServiceProvider.GetRequiredService<UserCache>();
        // Every row is read, including archived and deleted users, since Users is unfiltered.
        foreach (var user in database.Users)
        {
            userCache.Set(user);
        }

        var username = configuration["Administrator:Username"];
        var password = configuration["Administrator:Password"];
        // Both settings must be non-empty; otherwise setup ends with no administrator created.
        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
        {
            return;
        }

        var userDatabase = scope.ServiceProvider.GetRequiredService<IUserDatabase>();
        // The key is the lower-cased username, so "Admin" and "admin" find the same user.
        var userKey = username.ToLower();
        // Any existing ManicTime user with this key ends setup, so a restart neither duplicates
        // the administrator nor resets its password.
        if ((await userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey("ManicTime", userKey), CancellationToken.None)).Length != 0)
        {
            return;
        }

        var administrator = await userDatabase.SaveAsync(new ServerUser
        {
            UserType = "ManicTime",
            UserKey = userKey,
            Username = username,
            DisplayName = username,
            Password = scope.ServiceProvider.GetRequiredService<PasswordHasher>().HashPassword(password),
            Token = TripleDesCipher.Encrypt(scope.ServiceProvider.GetRequiredService<TokenGenerator>().Generate()),
        }, CancellationToken.None);

        // Done after the save, because the membership needs the UserId that the database assigned.
        await scope.ServiceProvider.GetRequiredService<ServerRoleDatabase>().AddMembersAsync(
            new ResourceRoleKey(ResourceKey.Server, ServerRole.Administrator.ServerRoleId), CancellationToken.None, administrator.UserId);
    }
}
