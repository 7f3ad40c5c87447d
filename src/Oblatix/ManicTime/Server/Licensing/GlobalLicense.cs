using System;

/// <summary>
/// Details of a license, as provided by the license source.
/// </summary>
internal record LicenseDetails(bool IsTrial, DateOnly? ExpiresOn, int? Seats, string Edition);

/// <summary>
/// Represents a license stored in the settings in the form of HOLDER-NAME:HOLDER-EMAIL.
/// </summary>
internal record LicenseKey(LicenseEdition Edition, string HolderName, string HolderEmail)
{
    /// <summary>
    /// License which is considered empty, with both the holder name and holder e-mail being <c>null</c>.
    /// </summary>
    public static readonly LicenseKey Empty = new(LicenseEdition.None, null, null);

    /// <summary>
    /// License holder name.
    /// </summary>
    public string HolderName
    {
        // Trimmed once at construction, so " Ann " and "Ann" give equal holder names, and record
        // equality compares the trimmed values.
        get;
    } = HolderName != null ? HolderName.Trim() : null;

    /// <summary>
    /// License holder e-mail.
    /// </summary>
    public string HolderEmail
    {
        get;
    } = HolderEmail != null ? HolderEmail.Trim() : null;

    /// <summary>
    /// Creates a new licensed instance of <see cref="LicenseKey"/> for the given holder.
    /// </summary>
    /// <param name="holderName">License holder name.</param>
    /// <param name="holderEmail">License holder e-mail.</param>
    /// <returns></returns>
    public static LicenseKey Create(string holderName, string holderEmail)
    {
        return new LicenseKey(LicenseEdition.Licensed, holderName, holderEmail);
    }

    /// <summary>
    /// Returns serialized holder name and holder e-mail, that would be accepted by <see cref="Parse(string)"/>.
    /// If the license is unlicensed, the empty license representation is returned.
    /// </summary>
    public string Format()
    {
        if (Edition == LicenseEdition.None)
        {
            return EmptyLicenseRepresentation;
        }

        // Only a licensed key with both holder parts non-empty serializes as NAME:EMAIL. Any other
        // combination falls through to the empty result below.
        if (Edition == LicenseEdition.Licensed &&
            string.IsNullOrEmpty(HolderName) == false &&
            string.IsNullOrEmpty(HolderEmail) == false)
        {
            return HolderName + ":" + HolderEmail;
        }

        return string.Empty;
    }

    /// <summary>
    /// Parses the external representation in the form of HOLDER-NAME:HOLDER-EMAIL into instance of <see cref="LicenseKey"/>.
    /// </summary>
    public static LicenseKey Parse(string serializedLicense)
    {
        if (string.IsNullOrWhiteSpace(serializedLicense))
        {
            return null;
        }

        if (serializedLicense == EmptyLicenseRepresentation)
        {
            return new LicenseKey(LicenseEdition.None, null, null);
        }

        // Empty entries are kept. For "a:b:c" only the first two parts are used, so anything after
        // a second ':' is dropped.
        var split = serializedLicense.Split(SeparatorArray, StringSplitOptions.None);

        return new LicenseKey(LicenseEdition.Licensed, split[0], split[1]);
    }

    private static readonly string[] SeparatorArray =
    {
        ":",
    };

    private static readonly string EmptyLicenseRepresentation = string.Empty;
}

namespace Oblatix.ManicTime.Server.Licensing
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Generates the hash of a license key.
    /// </summary>
    public static class LicenseKeyHashGenerator
    {
        public static string GenerateHash(string licenseKey)
        {
            // The key is encoded as UTF-8 before hashing. The result is the Base64 form of the
            // 16-byte MD5 digest, always 24 characters.
            return Convert.ToBase64String(HashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(licenseKey)));
        }

        private static readonly HashAlgorithm HashAlgorithm = MD5.Create();
    }
}
