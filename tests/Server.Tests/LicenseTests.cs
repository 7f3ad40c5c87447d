/*
 * Tests licence handling on a server whose licence source finds no licence. A licence check tells
 * an administrator "Invalid" but gives an ordinary user only nulls. Saving a licence through the
 * UI API rewrites only the licensing section of the global client settings. That request leaves
 * the stored licence as it is for an unrecognised type and clears it for a trial. The WebCat API
 * key provider depends on multitenancy, and the multitenant provider reads the key from the
 * settings.
 */
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Server.Tests;

public class LicenseTests
{
    [Fact]
    public async Task Every_key_is_refused_and_callers_without_the_operation_learn_nothing()
    {
        await using var factory = new ServerFactory();
        await TokenSignInTests.AddUserAsync(factory, "ann", "password", "ann-token");
        var administrator = await factory.CreateAdministratorClientAsync();
        var user = await factory.CreateClientForAsync("ann", "password");

        const string check = "/ui-api/license/check?licenseName=Ann&licenseKey=ann@example.com";
        // The administrator sees why the key failed, here "Invalid".
        Assert.Equal("{\"errorMessage\":\"Invalid\",\"freeUpgradeExpirationDate\":null,\"quantity\":null}", await administrator.GetStringAsync(check));
        // An ordinary user gets the same shape with every field null, so the result reveals
        // nothing.
        Assert.Equal("{\"errorMessage\":null,\"freeUpgradeExpirationDate\":null,\"quantity\":null}", await user.GetStringAsync(check));
    }

    [Fact]
    public async Task Saved_licence_replaces_only_its_section_and_loads_as_no_licence()
    {
        await using var factory = new ServerFactory();
        var settings = factory.Services.GetRequiredService<GlobalAppSettings>();
        using (var updater = await settings.GetUpdaterForGlobalScopeAsync())
        {
            // An unrelated section is seeded so the test can show that saving a licence keeps it.
            updater.SetClientSettings(new ClientSettingsDto("{\"Other\":{\"Value\":1}}"));
            await updater.CommitAsync();
        }
        var client = await factory.CreateAdministratorClientAsync();

        await PostAsync(client, "{\"licenseType\":\"license\",\"licenseName\":\" Ann \",\"licenseKey\":\"ann@example.com\"}");
        Assert.Equal("{\"Other\":{\"Value\":1},\"ClientSettingsLicensingDto\":{\"License\":\"Ann:ann@example.com\"}}", settings.GetSnapshot().GetClientSettings().Global);
        // The saved licence is found by no source, so reading it gives 204 No Content.
        Assert.Equal(HttpStatusCode.NoContent, (await client.GetAsync("/ui-api/license")).StatusCode);

        // An unrecognised licence type leaves the stored licence unchanged.
        await PostAsync(client, "{\"licenseType\":\"other\",\"licenseName\":\"Bob\",\"licenseKey\":\"bob@example.com\"}");
        Assert.Equal("Ann:ann@example.com", settings.GetSnapshot().GetClientSettings().DeserializeGlobal()!.Licensing!.License);

        // A trial clears the licence to an empty string.
        await PostAsync(client, "{\"licenseType\":\"trial\"}");
        Assert.Equal("", settings.GetSnapshot().GetClientSettings().DeserializeGlobal()!.Licensing!.License);
    }

    [Fact]
    public async Task Api_key_comes_from_the_licence_or_from_the_settings_when_multitenant()
    {
        await using var factory = new ServerFactory();
        using (var scope = factory.Services.CreateScope())
        {
            var provider = scope.ServiceProvider.GetRequiredService<IWebCatApiKeyProvider>();
            // Without multitenancy, the document-hash provider is chosen, and it gives no key
            // here.
            Assert.Equal("DocumentHashApiKeyProvider", provider.GetType().Name);
            Assert.Null(await provider.GetApiKeyAsync());
        }

        await using var multitenant = new ServerFactory { Configure = builder => builder.UseSetting("Server:Multitenancy", "true") };
        var cloudProvider = multitenant.Services.GetRequiredService<IWebCatApiKeyProvider>();
        Assert.IsType<CloudWebCatApiKeyProvider>(cloudProvider);
        // The provider was resolved before the commit below and still returns the new key
        // afterwards, so it reads the settings at call time.
        Assert.Null(await cloudProvider.GetApiKeyAsync());

        var settings = multitenant.Services.GetRequiredService<GlobalAppSettings>();
        using (var updater = await settings.GetUpdaterForGlobalScopeAsync())
        {
            updater.Set("automaticCategoryAssignment.apiKey", "key-1");
            await updater.CommitAsync();
        }
        Assert.Equal("key-1", await cloudProvider.GetApiKeyAsync());
    }

    /// <summary>
    /// Posts the JSON to the licence endpoint and throws on any status that is not a success.
    /// </summary>
    private static async Task PostAsync(HttpClient client, string json)
    {
        var response = await client.PostAsync("/ui-api/license", new StringContent(json, Encoding.UTF8, "application/json"));
        response.EnsureSuccessStatusCode();
    }
}
