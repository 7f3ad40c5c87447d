using System.Security;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// Holds the current <see cref="UserContext"/> of a lifetime scope (one a request).
/// </summary>
public class UserContextAccessor : IAuthorizationTokenAccessor, IUserAccessor, IUserContextScopeFactory
{
    /// <summary>
    /// Starts with no user, so User throws until a context is set.
    /// </summary>
    private UserContext _current = UserContext.None;

    public AuthorizationToken Token => _current.Token;

    public ServerUser User => _current.User ?? throw new SecurityException("No user is signed in.");

    public int LoggedInUserId => User.UserId;

    public IDisposable Create(UserContext userContext)
    {
        // The previous context is restored when the scope is disposed. Scopes must be disposed in
        // reverse order of creation for nesting to unwind correctly.
        var previous = _current;
        _current = userContext;

        return new Scope(() => _current = previous);
    }

    private sealed class Scope(Action restore) : IDisposable
    {
        public void Dispose()
        {
            restore();
        }
    }
}
