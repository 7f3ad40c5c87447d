// Stand-in for the licence validation library, which can't be had: it knows no licence, so every
// key and every holder is refused and the server runs unlicensed.

/// <summary>
/// Finds no licence for any holder or key.
/// </summary>
internal class RefusingLicenseInfoSource : ILicenseInfoSource
{
    public LicenseDetails? TryFindLicense(string holderName, string holderEmail) => null;

    public LicenseDetails? GetLicenseById(string holderName, string holderEmail) => null;

    public LicenseDetails? GetClientLicenseKey(string? licenseName, string? licenseKey) => null;
}
