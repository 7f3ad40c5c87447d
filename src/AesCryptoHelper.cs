/*
 * Encrypts an XElement into AES bytes and decrypts such bytes back into an XElement. Both
 * directions use the key and IV stored beforehand by SetKey and SetIv, held in static fields that
 * every caller shares. Each transform writes through a CryptoStream into a MemoryStream. Both
 * methods throw InvalidOperationException until both setters have run.
 */
using System.Security.Cryptography;
using System.Xml.Linq;
using Oblatix.ManicTime.Server.Properties;

static class AesCryptoHelper
{
    /// <summary>
    /// Null until the matching setter runs, and the null checks in both methods rely on that; each
    /// delegate hands back the array it was given.
    /// </summary>
    private static Func<byte[]>? _encryptionKey;
    private static Func<byte[]>? _encryptionIv;

    internal static void SetKey(byte[] key)
    {
        _encryptionKey = () => key;
    }

    internal static void SetIv(byte[] iv)
    {
        _encryptionIv = () => iv;
    }

    public static byte[] EncryptXml(XElement repository)
    {
        if (_encryptionKey == null || _encryptionIv == null)
        {
            throw new InvalidOperationException(R.XmlRepositoryEncrypter_EncryptRepository__Key_or_Iv_is_not_set_yet_);
        }

        using var aesManaged = Aes.Create();
        using var encryptor = aesManaged.CreateEncryptor(_encryptionKey(), _encryptionIv());
        using var ms = new MemoryStream();
        using var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write);

        repository.Save(cs);

        // Pushes the last padded block out of the transform; without it the ciphertext read below
        // would be truncated.
        cs.FlushFinalBlock();

        var data = ms.ToArray();

        ms.Position = 0;

        return data;
    }

    public static XElement DecryptXml(byte[] data)
    {
        if (_encryptionKey == null || _encryptionIv == null)
        {
            throw new InvalidOperationException(R.XmlRepositoryEncrypter_DecryptRepository__Key_or_Iv_is_not_set_yet_);
        }

        using var aesManaged = Aes.Create();
        using var decryptor = aesManaged.CreateDecryptor(_encryptionKey(), _encryptionIv());
        using var ms = new MemoryStream();
        using var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Write);

        cs.Write(data);

        cs.FlushFinalBlock();

        // Rewinds so that XElement.Load reads the decrypted XML from the start.
        ms.Position = 0;

        return XElement.Load(ms);
    }
}
