namespace Oblatix.ManicTime.Server.Properties;

/// <summary>
/// Messages of the server.
/// </summary>
internal static class R
{
    /// <summary>
    /// Encrypt and decrypt have separate entries with the same text.
    /// </summary>
    public static string XmlRepositoryEncrypter_EncryptRepository__Key_or_Iv_is_not_set_yet_ => "Key or Iv is not set yet.";
    public static string XmlRepositoryEncrypter_DecryptRepository__Key_or_Iv_is_not_set_yet_ => "Key or Iv is not set yet.";
}
