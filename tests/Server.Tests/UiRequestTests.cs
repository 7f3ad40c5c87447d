/*
 * Drives the generic UI request endpoint, where the path names a request type and the body is that
 * request's JSON. The tests cover archiving users with or without their administrator role, and
 * email changes under two authentication types. They also cover user lookup by name, workplace IP
 * validation, and the 401 and 404 answers. Some results are checked straight through the server's
 * database services in a fresh scope.
 */
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.Users;

namespace Server.Tests;

public class UiRequestTests
{
    [Fact]
    public async Task Archiving_keeps_or_drops_the_administrator_role_and_needs_the_delete_operation()
    {
        await using var factory = new ServerFactory();
        // The server-wide administrator role. Both seeded users are added to it so the archive
        // flag can be seen to keep or drop the membership.
        var administratorRole = new ResourceRoleKey(ResourceKey.Server, ServerRole.Administrator.ServerRoleId);
        var kept = await TokenSignInTests.AddUserAsync(factory, "kept", "password", "kept-token");
        var dropped = await TokenSignInTests.AddUserAsync(factory, "dropped", "password", "dropped-token");
        using (var scope = factory.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<ServerRoleDatabase>().AddMembersAsync(administratorRole, default, kept.UserId, dropped.UserId);
        var client = await factory.CreateAdministratorClientAsync();

        // With keepUserAsAdministrator true the role is kept; leaving it out drops the role. An
        // unknown user id still returns 200.
        Assert.Equal(HttpStatusCode.OK, (await PostAsync(client, "ArchiveUserRequest", $"{{\"userId\":{kept.UserId},\"keepUserAsAdministrator\":true}}")).Status);
        Assert.Equal(HttpStatusCode.OK, (await PostAsync(client, "ArchiveUserRequest", $"{{\"userId\":{dropped.UserId}}}")).Status);
        Assert.Equal(HttpStatusCode.OK, (await PostAsync(client, "ArchiveUserRequest", "{\"userId\":999}")).Status);

        using (var scope = factory.Services.CreateScope())
        {
            var users = scope.ServiceProvider.GetRequiredService<IUserDatabase>();
            var roles = scope.ServiceProvider.GetRequiredService<ServerRoleDatabase>();
            Assert.True((await users.GetUserAsync(kept.UserId, default))!.IsArchived);
            Assert.True((await users.GetUserAsync(dropped.UserId, default))!.IsArchived);
            Assert.True(await roles.IsMemberAsync(administratorRole, kept.UserId, default));
            Assert.False(await roles.IsMemberAsync(administratorRole, dropped.UserId, default));
        }

        await TokenSignInTests.AddUserAsync(factory, "ann", "password", "ann-token");
        var user = await factory.CreateClientForAsync("ann", "password");
        // A non-administrator gets 403 here, while the administrator got 200 for the same unknown
        // id, so the refusal does not depend on whether the user exists.
        Assert.Equal(HttpStatusCode.Forbidden, (await PostAsync(user, "ArchiveUserRequest", "{\"userId\":999}")).Status);
    }

    [Fact]
    public async Task Email_is_changed_except_under_OpenIdConnect()
    {
        await using var factory = new ServerFactory();
        var client = await factory.CreateAdministratorClientAsync();

        // User 1 is the administrator the server creates at startup.
        await PostAsync(client, "ChangeUserEmailRequest", "{\"userId\":1,\"newEmail\":\"admin@example.com\"}");
        Assert.Contains("\"email\":\"admin@example.com\"", (await PostAsync(client, "GetUserManagementUserByUsernameRequest", "{\"username\":\"admin\"}")).Body);

        // A second host over the same data directory, set to OpenIdConnect, sees the email stored
        // by the first host.
        await using var openIdConnect = new ServerFactory(factory.DataDir) { Configure = builder => builder.UseSetting("Server:AuthenticationType", "OpenIdConnect") };
        var openIdClient = await openIdConnect.CreateAdministratorClientAsync();
        // Under OpenIdConnect the change fails with 500 and the earlier email stays. The lookup
        // also finds "ADMIN" regardless of case.
        Assert.Equal(HttpStatusCode.InternalServerError, (await PostAsync(openIdClient, "ChangeUserEmailRequest", "{\"userId\":1,\"newEmail\":\"other@example.com\"}")).Status);
        Assert.Contains("\"email\":\"admin@example.com\"", (await PostAsync(openIdClient, "GetUserManagementUserByUsernameRequest", "{\"username\":\"ADMIN\"}")).Body);
    }

    [Fact]
    public async Task User_is_displayed_by_username_and_unknown_names_are_null()
    {
        await using var factory = new ServerFactory();
        var client = await factory.CreateAdministratorClientAsync();

        // The exact reply shape. The username keeps the configured case "Admin" although the
        // lookup used "admin".
        Assert.Equal("{\"user\":{\"userId\":1,\"username\":\"Admin\",\"displayName\":\"Admin\",\"email\":null,\"isArchived\":false,\"isLocked\":false}}",
            (await PostAsync(client, "GetUserManagementUserByUsernameRequest", "{\"username\":\"admin\"}")).Body);
        Assert.Equal("{\"user\":null}", (await PostAsync(client, "GetUserManagementUserByUsernameRequest", "{\"username\":\"nobody\"}")).Body);
    }

    [Fact]
    public async Task Workplace_rule_addresses_are_validated()
    {
        await using var factory = new ServerFactory();
        var client = await factory.CreateAdministratorClientAsync();
        string[] valid = ["192.0.2.1", "192.0.2.0/24", "2001:db8::1"];
        // The invalid entries are an octet above 255, plain text, an empty string, a short dotted
        // form and an IPv6 prefix longer than 128 bits.
        string[] invalid = ["192.0.2.300", "abc", "", "10.1", "2001:db8::/129"];

        foreach (var address in valid.Concat(invalid))
        {
            var (_, body) = await PostAsync(client, "WorkplaceRuleIpValidationRequest", $"{{\"ipAddress\":\"{address}\"}}");
            // Compares raw body text, so the key order and spacing of the JSON reply matter. The
            // address is passed as the failure message so a failing case names itself.
            Assert.True(body == (valid.Contains(address) ? "{\"isValid\":true}" : "{\"isValid\":false}"), address);
        }
    }

    [Fact]
    public async Task Unknown_requests_are_not_found_and_callers_must_be_signed_in()
    {
        await using var factory = new ServerFactory();

        // A caller that is not signed in gets 401. A signed-in caller that names a handler class
        // instead of a request type gets 404.
        Assert.Equal(HttpStatusCode.Unauthorized, (await PostAsync(factory.CreateClient(), "WorkplaceRuleIpValidationRequest", "{}")).Status);
        Assert.Equal(HttpStatusCode.NotFound, (await PostAsync(await factory.CreateAdministratorClientAsync(), "ArchiveUserRequestHandler", "{}")).Status);
    }

    /// <summary>
    /// Posts the JSON to the request named in the path and returns status and raw body without
    /// throwing on error codes, so tests can assert on refusals.
    /// </summary>
    private static async Task<(HttpStatusCode Status, string Body)> PostAsync(HttpClient client, string name, string json)
    {
        var response = await client.PostAsync("/ui-api/request/" + name, new StringContent(json, Encoding.UTF8, "application/json"));

        return (response.StatusCode, await response.Content.ReadAsStringAsync());
    }
}
