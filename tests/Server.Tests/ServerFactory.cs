/*
 * Hosts the server in memory through WebApplicationFactory, with settings pointed at a data
 * directory owned by this instance. It also hands out HTTP clients that already carry a bearer
 * token obtained from the token endpoint.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Server.Tests;

/// <summary>
/// Starts the server as Program does, on a data directory of its own.
/// </summary>
public sealed class ServerFactory(string? dataDir = null) : WebApplicationFactory<Program>
{
    public const string AdministratorPassword = "admin-password";

    /// <summary>
    /// A new temporary directory is created unless one is passed in. Passing one is how tests
    /// reopen the same stored data in a second host.
    /// </summary>
    public string DataDir { get; } = dataDir ?? Directory.CreateTempSubdirectory("server-tests-").FullName;

    /// <summary>
    /// Invoked last in ConfigureWebHost, so a test can override any setting made before it.
    /// </summary>
    public Action<IWebHostBuilder>? Configure { get; init; }

    /// <summary>
    /// Signs in at the token path and gives a client that sends the token.
    /// </summary>
    public async Task<HttpClient> CreateClientForAsync(string username, string password)
    {
        var client = CreateClient();
        var response = await client.PostAsync("/api/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "password",
            ["username"] = username,
            ["password"] = password,
        }));
        // Expects the sign-in to succeed. A refused sign-in has no token field, so this line
        // throws instead of returning a client.
        var token = Newtonsoft.Json.Linq.JObject.Parse(await response.Content.ReadAsStringAsync())["token"]!.ToString();
        client.DefaultRequestHeaders.Authorization = new("Bearer", token);

        return client;
    }

    public Task<HttpClient> CreateAdministratorClientAsync() => CreateClientForAsync("admin", AdministratorPassword);

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("Server:DataDir", DataDir);
        builder.UseSetting("DataProtection:Key", "00112233445566778899aabbccddeeff00112233445566778899aabbccddeeff");
        builder.UseSetting("DataProtection:Iv", "0f1e2d3c4b5a69788796a5b4c3d2e1f0");
        builder.UseSetting("TokenCipher:Key", "0123456789abcdeffedcba987654321000112233aabbccdd");
        // The configured name is "Admin" while clients sign in as "admin"; the tests rely on
        // usernames matching without regard to case.
        builder.UseSetting("Administrator:Username", "Admin");
        builder.UseSetting("Administrator:Password", AdministratorPassword);
        Configure?.Invoke(builder);
    }
}
