/*
 * Exercises the screenshot settings endpoint end to end. A POST stores the values in the data
 * directory's Settings/Global.json, and the GET returns a reduced view with enabled, dir and
 * keepDays. The first test reuses the same data directory in a second ServerFactory to show the
 * file outlives the host.
 */
using Newtonsoft.Json.Linq;

namespace Server.Tests;

public class ScreenshotsSettingsTests
{
    [Fact]
    public async Task Saved_settings_are_shown_and_kept_over_a_restart()
    {
        string dataDir;
        await using (var factory = new ServerFactory())
        {
            dataDir = factory.DataDir;
            var client = await factory.CreateAdministratorClientAsync();

            var saved = await client.PostAsync("/ui-api/screenshotsSettings?screenshotsEnabled=true&path=/shots&isPathDefault=false&daysLimitValue=5", null);
            saved.EnsureSuccessStatusCode();

            // keepDays reads back as null even though 5 was posted. The file itself still stores
            // daysLimitValue 5, as the check after the restart shows.
            Assert.Equal("{\"enabled\":true,\"dir\":\"/shots\",\"keepDays\":null}", await GetAsync(client));
        }

        // Passing the earlier directory makes the new host read the settings file the first host
        // wrote.
        await using var restarted = new ServerFactory(dataDir);
        var restartedClient = await restarted.CreateAdministratorClientAsync();
        Assert.Equal("{\"enabled\":true,\"dir\":\"/shots\",\"keepDays\":null}", await GetAsync(restartedClient));
        var stored = JObject.Parse(await File.ReadAllTextAsync(Path.Combine(dataDir, "Settings", "Global.json")));
        Assert.Equal(5, stored["screenshots"]!["daysLimitValue"]);
    }

    [Fact]
    public async Task Disabling_stores_only_the_flag_and_a_default_path_stores_no_dir()
    {
        await using var factory = new ServerFactory();
        var client = await factory.CreateAdministratorClientAsync();

        await client.PostAsync("/ui-api/screenshotsSettings?screenshotsEnabled=true&path=/shots&isPathDefault=false", null);
        // Disabling with a different path leaves dir at the previously stored value, so only the
        // enabled flag changes.
        await client.PostAsync("/ui-api/screenshotsSettings?screenshotsEnabled=false&path=/other&isPathDefault=false", null);
        Assert.Equal("{\"enabled\":false,\"dir\":\"/shots\",\"keepDays\":null}", await GetAsync(client));

        // With isPathDefault=true the posted path is ignored and dir becomes null.
        await client.PostAsync("/ui-api/screenshotsSettings?screenshotsEnabled=true&path=/other&isPathDefault=true", null);
        Assert.Equal("{\"enabled\":true,\"dir\":null,\"keepDays\":null}", await GetAsync(client));
    }

    private static Task<string> GetAsync(HttpClient client)
    {
        return client.GetStringAsync("/ui-api/screenshotsSettings");
    }
}
