/*
 * Covers the token endpoint and how the API answers callers that are not signed in or lack rights.
 * A successful sign-in returns a token, and each refusal carries an OAuth-style error code. API
 * clients get 401 with a Bearer WWW-Authenticate header and a JSON link to the token endpoint,
 * while browsers get a bare 401. AddUserAsync is the shared helper other test classes use to seed
 * accounts.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.Users;

namespace Server.Tests;

public class TokenSignInTests
{
    [Fact]
    public async Task Administrator_gets_a_token_and_every_refusal_has_its_error()
    {
        await using var factory = new ServerFactory();
        await AddUserAsync(factory, "locked", "password", "locked-token", lockSecret: "secret");
        var client = factory.CreateClient();

        // "ADMIN" signs in against the configured "Admin", so the username is matched regardless
        // of case.
        var (status, body) = await PostTokenAsync(client, "password", "ADMIN", ServerFactory.AdministratorPassword);
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.False(string.IsNullOrEmpty((string?)body["token"]));

        // A wrong password, an unknown user and a locked user all give the same invalid_grant
        // error.
        Assert.Equal("invalid_grant", (await PostTokenAsync(client, "password", "admin", "wrong")).Body["error"]);
        Assert.Equal("invalid_grant", (await PostTokenAsync(client, "password", "nobody", "password")).Body["error"]);
        Assert.Equal("invalid_grant", (await PostTokenAsync(client, "password", "locked", "password")).Body["error"]);
        // Only the password grant is accepted. An empty password counts as a malformed request,
        // not a failed grant.
        Assert.Equal("unsupported_grant_type", (await PostTokenAsync(client, "client_credentials", "admin", ServerFactory.AdministratorPassword)).Body["error"]);
        Assert.Equal("invalid_request", (await PostTokenAsync(client, "password", "admin", "")).Body["error"]);
        // A GET carries no form body, so it is refused with 400 and invalid_request.
        var get = await client.GetAsync("/api/token");
        Assert.Equal(HttpStatusCode.BadRequest, get.StatusCode);
        Assert.Equal("invalid_request", JObject.Parse(await get.Content.ReadAsStringAsync())["error"]);
    }

    [Fact]
    public async Task Api_requests_without_a_valid_token_get_401_with_the_token_link()
    {
        await using var factory = new ServerFactory();
        await AddUserAsync(factory, "locked", "password", "locked-token", lockSecret: "secret");
        var client = factory.CreateClient();

        // A missing header, an unknown token and a locked user's token must all give the same
        // challenge.
        foreach (var token in new[] { null, "wrong-token", "locked-token" })
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, "/ui-api/screenshotsSettings");
            if (token != null)
                request.Headers.Authorization = new("Bearer", token);
            var response = await client.SendAsync(request);

            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            Assert.Equal("Bearer", response.Headers.WwwAuthenticate.Single().Scheme);
            // The body's links array leads clients to the token endpoint through its first entry.
            var link = JObject.Parse(await response.Content.ReadAsStringAsync())["links"]![0]!;
            Assert.Equal("manictime/token", link["rel"]);
            Assert.Equal("http://localhost/api/token", link["href"]);
        }

        // Sent straight through the TestServer with an Accept header listing JSON types. This
        // shows that such an Accept header also gets the JSON body, not only requests that send no
        // Accept header.
        var answer = await factory.Server.SendAsync(context =>
        {
            context.Request.Path = "/ui-api/screenshotsSettings";
            context.Request.Headers.Accept = "application/json, text/json";
        });
        Assert.Equal((int)HttpStatusCode.Unauthorized, answer.Response.StatusCode);
        Assert.StartsWith("application/json", answer.Response.ContentType);
        Assert.Equal("manictime/token", JObject.Parse(await new StreamReader(answer.Response.Body).ReadToEndAsync())["links"]![0]!["rel"]);
    }

    [Fact]
    public async Task Browser_requests_are_not_answered_with_the_token_link()
    {
        await using var factory = new ServerFactory();
        using var request = new HttpRequestMessage(HttpMethod.Get, "/ui-api/screenshotsSettings");
        // An Accept list led by text/html marks the caller as a browser. It gets 401 with no
        // challenge header and an empty body.
        request.Headers.Accept.ParseAdd("text/html,application/xhtml+xml");

        var response = await factory.CreateClient().SendAsync(request);

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        Assert.Empty(response.Headers.WwwAuthenticate);
        Assert.Equal("", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Signed_in_user_who_is_not_an_administrator_gets_403()
    {
        await using var factory = new ServerFactory();
        await AddUserAsync(factory, "ann", "password", "ann-token");
        var client = await factory.CreateClientForAsync("ann", "password");

        var response = await client.GetAsync("/ui-api/screenshotsSettings");

        // Being signed in gets past 401, but the settings endpoint still refuses a
        // non-administrator with 403.
        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
    }

    /// <summary>
    /// Parses every reply as JSON, so the token endpoint is expected to answer refusals with a JSON
    /// body too.
    /// </summary>
    private static async Task<(HttpStatusCode Status, JObject Body)> PostTokenAsync(HttpClient client, string grantType, string username, string password)
    {
        var response = await client.PostAsync("/api/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = grantType,
            ["username"] = username,
            ["password"] = password,
        }));

        return (response.StatusCode, JObject.Parse(await response.Content.ReadAsStringAsync()));
    }

    /// <summary>
    /// Saves the user through IUserDatabase in its own scope and returns it with the UserId the
    /// database assigned. The password is hashed, and the plain token and lock secret are encrypted
    /// with TripleDesCipher before storage. Passing a lockSecret is what makes the user locked, as
    /// the sign-in tests show.
    /// </summary>
    internal static async Task<ServerUser> AddUserAsync(ServerFactory factory, string username, string password, string token, string? lockSecret = null)
    {
        using var scope = factory.Services.CreateScope();

        return await scope.ServiceProvider.GetRequiredService<IUserDatabase>().SaveAsync(new ServerUser
        {
            UserType = "ManicTime",
            UserKey = username,
            Username = username,
            DisplayName = username,
            Password = scope.ServiceProvider.GetRequiredService<PasswordHasher>().HashPassword(password),
            Token = TripleDesCipher.Encrypt(token),
            LockSecret = lockSecret == null ? null : TripleDesCipher.Encrypt(lockSecret),
        }, CancellationToken.None);
    }
}
