/*
 * Wraps a license key, a quantity and a key checksum in a System.ComponentModel.License subclass,
 * with all three set once by the constructor and exposed through read-only properties.
 */
using System.ComponentModel;

internal class KeyedLicense
    : License
{
    private string mLicenseKey;
    private int mQuantity;
    private string mKeyChecksum;

    public override string LicenseKey
    {
        get
        {
            return mLicenseKey;
        }
    }

    public int Quantity
    {
        get
        {
            return mQuantity;
        }
    }

    public String KeyChecksum
    {
        get
        {
            return mKeyChecksum;
        }
    }

    /// <summary>
    /// Holds no resources, so disposal does nothing.
    /// </summary>
    public override void Dispose()
    {
    }

    public KeyedLicense(string licenseKey, int quantity, string keyChecksum)
    {
        mLicenseKey = licenseKey;
        mQuantity = quantity;
        mKeyChecksum = keyChecksum;
    }
}
