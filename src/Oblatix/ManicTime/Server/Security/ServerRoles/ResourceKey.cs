namespace Oblatix.ManicTime.Server.Security.ServerRoles;

/// <summary>
/// A resource that roles are held on; <see cref="Server"/> is the whole server.
/// </summary>
public record ResourceKey(string Value)
{
    public static readonly ResourceKey Server = new("server");
}

public record ResourceRoleKey(ResourceKey ResourceKey, string ServerRoleId);
