using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Shared.Security;

public interface IUserAccessor
{
    /// <summary>
    /// The signed-in user; throws <see cref="System.Security.SecurityException"/> when there is none.
    /// </summary>
    ServerUser User { get; }
}
