/*
 * Tests the global settings updater. A value set on an updater stays invisible until CommitAsync;
 * after the commit it is announced to subscribers, seen by newly resolved snapshots and still
 * present when a server restarts on the same data directory. An updater disposed without
 * committing writes nothing.
 */
using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Server.Tests;

public class GlobalAppSettingsTests
{
    [Fact]
    public async Task Committed_values_are_stored_announced_and_kept_over_a_restart()
    {
        string dataDir;
        await using (var factory = new ServerFactory())
        {
            dataDir = factory.DataDir;
            var settings = factory.Services.GetRequiredService<GlobalAppSettings>();
            string? announced = null;
            using var subscription = settings.Subscribe(snapshot => announced = snapshot.Get<string>("section.value"));

            using (var updater = await settings.GetUpdaterForGlobalScopeAsync())
            {
                updater.Set("section.value", "stored");
                // Before the commit, the current snapshot still lacks the value.
                Assert.Null(settings.GetSnapshot().Get<string>("section.value"));
                await updater.CommitAsync();
            }

            Assert.Equal("stored", announced);
            // A snapshot resolved after the commit sees the value because each resolution takes a
            // new snapshot.
            Assert.Equal("stored", factory.Services.GetRequiredService<IGlobalAppSettingsSnapshot>().Get<string>("section.value"));
        }

        await using var restarted = new ServerFactory(dataDir);
        Assert.Equal("stored", restarted.Services.GetRequiredService<GlobalAppSettings>().GetSnapshot().Get<string>("section.value"));
    }

    [Fact]
    public async Task An_updater_disposed_without_commit_stores_nothing()
    {
        await using var factory = new ServerFactory();
        var settings = factory.Services.GetRequiredService<GlobalAppSettings>();

        using (var updater = await settings.GetUpdaterForGlobalScopeAsync())
        {
            updater.Set("value", 1);
        }

        using var next = await settings.GetUpdaterForGlobalScopeAsync();
        // The value was never stored, so it reads as int's default of 0, and no Settings folder
        // was created on disk.
        Assert.Equal(0, next.Get<int>("value"));
        Assert.False(Directory.Exists(Path.Combine(factory.DataDir, "Settings")));
    }
}
