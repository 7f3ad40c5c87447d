/// <summary>
/// Looks licences up by their holder; every lookup gives null when no such licence is known.
/// </summary>
internal interface ILicenseInfoSource
{
    LicenseDetails? TryFindLicense(string holderName, string holderEmail);

    LicenseDetails? GetLicenseById(string holderName, string holderEmail);

    LicenseDetails? GetClientLicenseKey(string? licenseName, string? licenseKey);
}
