/// <summary>
/// The licence the server runs under: the key stored in the settings and the details found for it.
/// </summary>
internal class CurrentUserContext
{
    /// <summary>
    /// Shared context for a server with no licence, built from the empty key and details that have
    /// no seats.
    /// </summary>
    public static readonly CurrentUserContext Unlicensed = new(LicenseKey.Empty, new LicenseDetails(false, null, null, ""));

    public CurrentUserContext(LicenseKey licenseKey, LicenseDetails licenseDetails)
    {
        LegacyKey = licenseKey;
        ClientLicenseKey = licenseDetails;
        // The licence counts as expired only when its expiry date is strictly before today's UTC
        // date. An expiry on the current UTC day gives false, and a day earlier gives true.
        // Missing seats give 0 copies.
        License = new LicenseState(
            licenseDetails.ExpiresOn < DateOnly.FromDateTime(DateTime.UtcNow),
            licenseDetails.Seats ?? 0);
        // Only the None edition gives no API key; every other edition hands out the key's
        // formatted text as a valid key.
        ApiKey = licenseKey.Edition == LicenseEdition.None
            ? new LicenseApiKey(LicenseApiKeyStatus.None, null)
            : new LicenseApiKey(LicenseApiKeyStatus.Valid, licenseKey.Format());
    }

    public LicenseKey LegacyKey { get; }

    public LicenseDetails ClientLicenseKey { get; }

    public LicenseState License { get; }

    public LicenseApiKey ApiKey { get; }
}

internal record LicenseState(bool IsExpired, int Copies);

internal record LicenseApiKey(LicenseApiKeyStatus Status, string? Key);

internal enum LicenseApiKeyStatus
{
    None,
    Valid,
}
