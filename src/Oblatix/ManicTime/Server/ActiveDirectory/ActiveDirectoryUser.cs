/*
 * Immutable user value; the display name may be null, the username not.
 */
namespace Oblatix.ManicTime.Server.ActiveDirectory;

public record ActiveDirectoryUser(string Sid, string? Name, string Username);
