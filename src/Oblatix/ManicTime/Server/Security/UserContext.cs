using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Settings;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// Who the current work runs for, what that user may do, and the user's settings scope.
/// </summary>
public record UserContext(ServerUser? User, AuthorizationToken Token, SettingsScope? SettingsScope = null)
{
    public static readonly UserContext None = new(null, AuthorizationToken.NotSet);
}
