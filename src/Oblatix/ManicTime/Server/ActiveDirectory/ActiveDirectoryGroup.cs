/*
 * Immutable group value: its SID, its name and its member users.
 */
namespace Oblatix.ManicTime.Server.ActiveDirectory;

public record ActiveDirectoryGroup(string Sid, string Name, IReadOnlyList<ActiveDirectoryUser> Users);
