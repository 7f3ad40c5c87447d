using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;
using System.Security.Principal;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// Looks Windows users up through System.DirectoryServices.AccountManagement, which works on Windows
/// only: first in the domain, then on this machine.
/// </summary>
public class WindowsUserFinder : IWindowsUserFinder
{
    [SupportedOSPlatform("windows")]
    public ServerUser? Find(string username)
    {
        // Disposed here, because only its SID and names are read.
        using var principal = FindPrincipal(username, out _);

        // No principal, or one without a SID, gives null. The SID value becomes the user's key.
        return principal?.Sid == null
            ? null
            : ServerUser.CreateNew("Windows", principal.Sid.Value, username, principal.DisplayName ?? username, principal.EmailAddress);
    }

    [SupportedOSPlatform("windows")]
    public WindowsUserInfo? FindByUsername(string username)
    {
        // Not disposed here, because a domain principal is handed on inside the WindowsUserInfo.
        var principal = FindPrincipal(username, out var isMachine);
        if (principal == null)
            return null;

        // A machine account comes back as a WindowsIdentity, a domain account as the principal
        // itself.
        return isMachine
            ? new WindowsUserInfo(true, new WindowsIdentity(principal.UserPrincipalName ?? username), null)
            : new WindowsUserInfo(false, null, principal);
    }

    [SupportedOSPlatform("windows")]
    public Task<(string? DisplayName, string? Email)> GetUserDetailsFromActiveDirectoryAsync(string username, CancellationToken cancellationToken)
    {
        using var principal = FindPrincipal(username, out _);

        return Task.FromResult((principal?.DisplayName, principal?.EmailAddress));
    }

    [SupportedOSPlatform("windows")]
    private static UserPrincipal? FindPrincipal(string username, out bool isMachine)
    {
        // The domain is searched first, so a domain user hides a local user with the same name.
        foreach (var contextType in new[] { ContextType.Domain, ContextType.Machine })
        {
            // An unreachable domain throws PrincipalServerDownException. It is swallowed so the
            // machine is still searched.
            try
            {
                var context = new PrincipalContext(contextType);
                if (UserPrincipal.FindByIdentity(context, username) is { } principal)
                {
                    isMachine = contextType == ContextType.Machine;
                    return principal;
                }
            }
            catch (PrincipalServerDownException)
            {
            }
        }

        // Found in neither context.
        isMachine = false;
        return null;
    }
}
