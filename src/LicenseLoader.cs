/*
 * Reads the global client settings, hands their licensing section to LicenseSettingsWriter, then
 * parses the stored license string into a LicenseKey. Load returns null when no license is stored
 * or the license source finds no matching details. It returns CurrentUserContext.Unlicensed for
 * edition None, and otherwise a context built from the key and the looked-up details.
 */
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.ClientSettings.Dto;

/// <summary>
/// Loads the license stored in the global settings.
/// </summary>
internal class LicenseLoader
{
    private readonly Oblatix.ManicTime.Shared.AppSettings.GlobalAppSettings securedGlobalAppSettings;
    private readonly ILicenseInfoSource licenseInfoSource;

    public LicenseLoader(
        Oblatix.ManicTime.Shared.AppSettings.GlobalAppSettings globalAppSettings,
        ILicenseInfoSource licenseInfoSource)
    {
        this.securedGlobalAppSettings = globalAppSettings;
        this.licenseInfoSource = licenseInfoSource;
    }

    public CurrentUserContext Load()
    {
        var clientSettings = this.securedGlobalAppSettings.GetSnapshotForGlobalScope().GetClientSettings()
            .DeserializeGlobal();
        // When the deserialized settings are null, the null-conditional access yields a null
        // licensing section, and the license string below is null too.
        ClientSettingsLicensingDto licensing = clientSettings?.Licensing;
        LicenseSettingsWriter.Write(licensing);

        // Parse returns null for a null or whitespace string, so missing settings end Load with
        // null instead of an exception.
        LicenseKey licenseKey = LicenseKey.Parse(licensing?.License);
        if (licenseKey == null)
        {
            return null;
        }

        if (licenseKey.Edition == LicenseEdition.None)
        {
            return CurrentUserContext.Unlicensed;
        }

        // The lookup gets the holder name and e-mail as trimmed by LicenseKey.
        LicenseDetails licenseDetails = this.licenseInfoSource.GetLicenseById(
            licenseKey.HolderName,
            licenseKey.HolderEmail);

        if (licenseDetails == null)
        {
            return null;
        }

        return new CurrentUserContext(licenseKey, licenseDetails);
    }
}
