using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Server.Tests;

/// <summary>
/// Starts the server as Program does, on a data directory of its own.
/// </summary>
public sealed class ServerFactory(string? dataDir = null) : WebApplicationFactory<Program>
{
    public string DataDir { get; } = dataDir ?? Directory.CreateTempSubdirectory("server-tests-").FullName;

    public Action<IWebHostBuilder>? Configure { get; init; }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("Server:DataDir", DataDir);
        builder.UseSetting("DataProtection:Key", "00112233445566778899aabbccddeeff00112233445566778899aabbccddeeff");
        builder.UseSetting("DataProtection:Iv", "0f1e2d3c4b5a69788796a5b4c3d2e1f0");
        Configure?.Invoke(builder);
    }
}
