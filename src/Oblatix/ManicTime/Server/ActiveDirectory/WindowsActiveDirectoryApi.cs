using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;

namespace Oblatix.ManicTime.Server.ActiveDirectory;

/// <summary>
/// Directory access through System.DirectoryServices.AccountManagement, which works on Windows only.
/// </summary>
[SupportedOSPlatform("windows")]
public class WindowsActiveDirectoryApi : IActiveDirectoryApi
{
    public ActiveDirectoryDomain GetCurrentDomain()
    {
        using var context = new PrincipalContext(ContextType.Domain);

        return new ActiveDirectoryDomain(context.ConnectedServer ?? context.Name ?? "");
    }

    public IReadOnlyList<ActiveDirectoryGroup> GetGroups(ActiveDirectoryDomain domain)
    {
        using var context = new PrincipalContext(ContextType.Domain, domain.Name);
        using var searcher = new PrincipalSearcher(new GroupPrincipal(context));

        return [.. searcher.FindAll().OfType<GroupPrincipal>().Select(group => new ActiveDirectoryGroup(
            group.Sid.Value,
            group.Name,
            [.. group.GetMembers(true).OfType<UserPrincipal>().Select(user => new ActiveDirectoryUser(user.Sid.Value, user.DisplayName, user.SamAccountName))]))];
    }
}
