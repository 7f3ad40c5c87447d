namespace Oblatix.ManicTime.Server.Security.ServerRoles;

/// <summary>
/// A role that users hold on a resource.
/// </summary>
public record ServerRole(string ServerRoleId, string Name)
{
    public static readonly ServerRole Administrator = new("administrator", "Administrator");
}
