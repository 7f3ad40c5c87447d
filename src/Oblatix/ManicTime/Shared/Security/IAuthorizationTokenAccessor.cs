/*
 * Gives access to an AuthorizationToken through a single read-only property.
 */
namespace Oblatix.ManicTime.Shared.Security;

public interface IAuthorizationTokenAccessor
{
    AuthorizationToken Token { get; }
}
