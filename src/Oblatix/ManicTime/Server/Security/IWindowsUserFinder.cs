using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;
using System.Security.Principal;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// Finds Windows users in the directory or on the machine.
/// </summary>
public interface IWindowsUserFinder
{
    ServerUser? Find(string username);

    [SupportedOSPlatform("windows")]
    WindowsUserInfo? FindByUsername(string username);

    [SupportedOSPlatform("windows")]
    Task<(string? DisplayName, string? Email)> GetUserDetailsFromActiveDirectoryAsync(string username, CancellationToken cancellationToken);
}

/// <summary>
/// A Windows account: a machine's own account has its identity, a directory account its principal.
/// </summary>
public record WindowsUserInfo(bool IsADMachine, WindowsIdentity? WindowsUserIdentity, UserPrincipal? UserPrincipal);
