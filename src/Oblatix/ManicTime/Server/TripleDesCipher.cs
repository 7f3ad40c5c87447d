using System.Security.Cryptography;
using System.Text;

namespace Oblatix.ManicTime.Server;

/// <summary>
/// Encrypts users' tokens and secrets for storage. The same text always gives the same cipher text,
/// so a user can be found by an encrypted token.
/// </summary>
public static class TripleDesCipher
{
    private static byte[]? _key;

    public static void SetKey(byte[] key)
    {
        _key = key;
    }

    public static string Encrypt(string text)
    {
        using var tripleDes = Create();

        return Convert.ToBase64String(tripleDes.EncryptEcb(Encoding.UTF8.GetBytes(text), PaddingMode.PKCS7));
    }

    public static string Decrypt(string cipherText)
    {
        using var tripleDes = Create();

        return Encoding.UTF8.GetString(tripleDes.DecryptEcb(Convert.FromBase64String(cipherText), PaddingMode.PKCS7));
    }

    private static TripleDES Create()
    {
        var tripleDes = TripleDES.Create();
        tripleDes.Key = _key ?? throw new InvalidOperationException("The token cipher key is not set.");

        return tripleDes;
    }
}
