namespace Oblatix.ManicTime.Server.ActiveDirectory;

/// <summary>
/// Reads domains, groups and their users from the directory.
/// </summary>
public interface IActiveDirectoryApi
{
    ActiveDirectoryDomain GetCurrentDomain();

    IReadOnlyList<ActiveDirectoryGroup> GetGroups(ActiveDirectoryDomain domain);
}
