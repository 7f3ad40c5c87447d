using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Shared.Logging;

/// <summary>
/// Writes to the application log which licensing or deployment settings were read or saved; no
/// password or key value is written.
/// </summary>
internal static class LicenseSettingsWriter
{
    private static ILogger Logger => ApplicationLog.LoggerFactory.CreateLogger(nameof(LicenseSettingsWriter));

    public static void Write(ClientSettingsLicensingDto? licensing)
    {
        Logger.LogInformation("Licensing settings: {State}",
            licensing == null ? "none" : string.IsNullOrEmpty(licensing.License) ? "empty licence" : "licence set");
    }

    public static void Write(DeploymentFileDto? deployment, bool shownToClient)
    {
        Logger.LogInformation("Deployment settings (shown to the client: {ShownToClient}): {State}, server address {Url}, password set: {PasswordSet}",
            shownToClient, deployment == null ? "none" : "set", deployment?.Server?.Url, string.IsNullOrEmpty(deployment?.Server?.Password) == false);
    }
}
