using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// Who the current work runs for, and what that user may do.
/// </summary>
public record UserContext(ServerUser? User, AuthorizationToken Token)
{
    public static readonly UserContext None = new(null, AuthorizationToken.NotSet);
}
