namespace Oblatix.ManicTime.Server.Security;

public interface IUserContextScopeFactory
{
    /// <summary>
    /// Makes <paramref name="userContext"/> current until the returned scope is disposed.
    /// </summary>
    IDisposable Create(UserContext userContext);

    /// <summary>
    /// The id of the current user; throws <see cref="System.Security.SecurityException"/> when there
    /// is none.
    /// </summary>
    int LoggedInUserId { get; }
}
