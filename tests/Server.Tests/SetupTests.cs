/*
 * Tests the deployment setup endpoint. GET returns the stored deployment settings, or an empty
 * body when none exist. POST builds a deployment file from the stored settings, or from defaults,
 * marked to forbid overrides. checkUser reports a numeric status for a client username. Settings
 * are stored through the global-scope updater of GlobalAppSettings, the same store the endpoint
 * reads.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Server.Tests;

public class SetupTests
{
    [Fact]
    public async Task Deployment_file_carries_the_stored_settings_and_forbids_overrides()
    {
        await using var factory = new ServerFactory();
        var client = await factory.CreateAdministratorClientAsync();
        // Nothing is stored yet, so the body is empty text rather than an empty JSON object.
        Assert.Equal("", await client.GetStringAsync("/ui-api/setup"));

        // With nothing stored, POST falls back to the test server's own base address and sets
        // _override to "forbid".
        var generated = JObject.Parse(await (await client.PostAsync("/ui-api/setup", null)).Content.ReadAsStringAsync());
        Assert.Equal("http://localhost", generated["server"]!["url"]);
        Assert.Equal("forbid", generated["_override"]);

        var settings = factory.Services.GetRequiredService<GlobalAppSettings>();
        // CommitAsync stores the deployment value; the next GET and POST both read it back instead
        // of the defaults.
        using (var updater = await settings.GetUpdaterForGlobalScopeAsync())
        {
            updater.Set("deployment", new { server = new { url = "https://time.example.com" } });
            await updater.CommitAsync();
        }
        Assert.Equal("https://time.example.com", JObject.Parse(await client.GetStringAsync("/ui-api/setup"))["server"]!["url"]);
        var stored = JObject.Parse(await (await client.PostAsync("/ui-api/setup", null)).Content.ReadAsStringAsync());
        Assert.Equal("https://time.example.com", stored["server"]!["url"]);
    }

    [Fact]
    public async Task Deployment_settings_need_the_settings_right()
    {
        await using var factory = new ServerFactory();
        await TokenSignInTests.AddUserAsync(factory, "ann", "password", "ann-token");
        var client = await factory.CreateClientForAsync("ann", "password");

        // The user is signed in but lacks the settings right, so both verbs give 403 rather than
        // 401.
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("/ui-api/setup")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await client.PostAsync("/ui-api/setup", null)).StatusCode);
    }

    [Fact]
    public async Task Client_user_check_tells_valid_locked_and_unknown_users_apart()
    {
        await using var factory = new ServerFactory();
        await TokenSignInTests.AddUserAsync(factory, "locked", "password", "locked-token", lockSecret: "secret");
        var client = await factory.CreateAdministratorClientAsync();

        // Traced codes: 0 for an existing unlocked user, matched regardless of case; 1 for an
        // unknown or empty name; 2 for a user stored with a lock secret.
        Assert.Equal("0", await client.GetStringAsync("/ui-api/setup/checkUser?clientUsername=ADMIN"));
        Assert.Equal("1", await client.GetStringAsync("/ui-api/setup/checkUser?clientUsername=nobody"));
        Assert.Equal("1", await client.GetStringAsync("/ui-api/setup/checkUser?clientUsername="));
        Assert.Equal("2", await client.GetStringAsync("/ui-api/setup/checkUser?clientUsername=locked"));
    }
}
