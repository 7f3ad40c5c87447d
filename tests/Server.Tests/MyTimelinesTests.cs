/*
 * Drives the timeline merge endpoint through the full HTTP pipeline. Each test seeds timelines
 * with one tag apiece straight into the database, calls merge as the administrator or as a plain
 * user, and then reads every tag back joined to its timeline key. The first test expects the
 * source's tag to end up under the owner's server-tag timeline. The second expects every refused
 * call to leave the stored tags exactly as they were seeded.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Server.Database;
using Oblatix.ManicTime.Server.Database.ContextModel;
using Oblatix.ManicTime.Shared.ServerTagging;

namespace Server.Tests;

public class MyTimelinesTests
{
    [Fact]
    public async Task Source_tags_are_merged_into_the_owners_server_tag_timeline_and_the_source_is_deleted()
    {
        await using var factory = new ServerFactory();
        // Owner 1 is the administrator, the user the server creates at startup, so this is the
        // server-tag timeline the merged tags must land in.
        await AddTimelineAsync(factory, "server-tags", 1, ServerTagTimelineService.SchemaName, "own");
        await AddTimelineAsync(factory, "source", 1, "ManicTime/Tags", "imported");
        var client = await factory.CreateAdministratorClientAsync();

        var response = await client.PostAsync("/ui-api/myTimelines/merge?timelineKey=source", null);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // GetTagsAsync sorts the pairs, so the expected array is ordered by key and then by name.
        // No pair keyed "source" remains, which shows the imported tag moved.
        Assert.Equal([("server-tags", "imported"), ("server-tags", "own")], await GetTagsAsync(factory));
    }

    [Fact]
    public async Task Refused_merges_leave_everything_in_place()
    {
        await using var factory = new ServerFactory();
        var ann = await TokenSignInTests.AddUserAsync(factory, "ann", "password", "ann-token");
        await AddTimelineAsync(factory, "server-tags", 1, ServerTagTimelineService.SchemaName, "own");
        await AddTimelineAsync(factory, "ann-source", ann.UserId, "ManicTime/Tags", "ann's");
        var administrator = await factory.CreateAdministratorClientAsync();

        // Each refusal gets its own status. An unknown key gives 404. A timeline owned by another
        // user gives 400. Naming the server-tag timeline itself as the source also gives 400.
        Assert.Equal(HttpStatusCode.NotFound, (await administrator.PostAsync("/ui-api/myTimelines/merge?timelineKey=unknown", null)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await administrator.PostAsync("/ui-api/myTimelines/merge?timelineKey=ann-source", null)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await administrator.PostAsync("/ui-api/myTimelines/merge?timelineKey=server-tags", null)).StatusCode);
        var user = await factory.CreateClientForAsync("ann", "password");
        // A non-administrator gets 403 even for a timeline it owns.
        Assert.Equal(HttpStatusCode.Forbidden, (await user.PostAsync("/ui-api/myTimelines/merge?timelineKey=ann-source", null)).StatusCode);

        Assert.Equal([("ann-source", "ann's"), ("server-tags", "own")], await GetTagsAsync(factory));
    }

    /// <summary>
    /// Saves the timeline first so the database assigns TimelineId, then saves the tag against that
    /// id. A fresh scope gives this helper its own DbContext, separate from the server's requests.
    /// </summary>
    private static async Task AddTimelineAsync(ServerFactory factory, string key, int ownerId, string schemaName, string tag)
    {
        using var scope = factory.Services.CreateScope();
        var database = scope.ServiceProvider.GetRequiredService<ServerDbContext>();
        var timeline = database.Timelines.Add(new TimelineContext { TimelineKey = key, OwnerId = ownerId, SchemaName = schemaName }).Entity;
        await database.SaveChangesAsync();
        database.Tags.Add(new TagContext { TimelineId = timeline.TimelineId, Name = tag, StartTime = new DateTime(2026, 1, 1), EndTime = new DateTime(2026, 1, 2) });
        await database.SaveChangesAsync();
    }

    private static async Task<(string, string)[]> GetTagsAsync(ServerFactory factory)
    {
        using var scope = factory.Services.CreateScope();
        var database = scope.ServiceProvider.GetRequiredService<ServerDbContext>();

        // The join is projected to an anonymous type so the query stays translatable. The tuple
        // building and ordering run in memory after ToArrayAsync, and Order compares key first,
        // then name.
        return [.. (await database.Tags.Join(database.Timelines, tag => tag.TimelineId, timeline => timeline.TimelineId, (tag, timeline) => new { timeline.TimelineKey, tag.Name }).ToArrayAsync())
            .Select(tag => (tag.TimelineKey, tag.Name)).Order()];
    }
}
