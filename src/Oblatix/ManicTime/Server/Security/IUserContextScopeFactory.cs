namespace Oblatix.ManicTime.Server.Security;

public interface IUserContextScopeFactory
{
    /// <summary>
    /// Makes <paramref name="userContext"/> current until the returned scope is disposed.
    /// </summary>
    IDisposable Create(UserContext userContext);
}
