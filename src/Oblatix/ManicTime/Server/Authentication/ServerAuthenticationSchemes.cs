namespace Oblatix.ManicTime.Server.Authentication;

public static class ServerAuthenticationSchemes
{
    /// <summary>
    /// Bearer tokens issued at the token path.
    /// </summary>
    public const string OAuth = "OAuth";
}
