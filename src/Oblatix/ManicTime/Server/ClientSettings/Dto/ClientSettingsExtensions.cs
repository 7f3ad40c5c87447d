/*
 * Reads and writes the client settings and the deployment file in the global app settings, under
 * the keys "clientSettings" and "deployment".
 */
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

public static class ClientSettingsExtensions
{
    public static ClientSettingsDto GetClientSettings(this IGlobalAppSettingsSnapshot snapshot)
    {
        // A missing entry becomes settings with a null Global, so this never returns null;
        // DeserializeGlobal then gives null.
        return snapshot.Get<ClientSettingsDto>("clientSettings") ?? new ClientSettingsDto(Global: null);
    }

    public static void SetClientSettings(this IGlobalAppSettingsUpdater updater, ClientSettingsDto clientSettings)
    {
        updater.Set("clientSettings", clientSettings);
    }

    public static DeploymentFileDto? GetDeploymentContent(this IGlobalAppSettingsSnapshot snapshot)
    {
        return snapshot.Get<DeploymentFileDto>("deployment");
    }
}
