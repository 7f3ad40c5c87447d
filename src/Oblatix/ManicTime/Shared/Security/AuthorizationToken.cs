/*
 * Authorization decides by role only: the Administrator token allows every operation and NotSet
 * allows none, so AssertAuthorized throws SecurityException for NotSet.
 */
using System.Security;

namespace Oblatix.ManicTime.Shared.Security;

/// <summary>
/// What the current user may do: an administrator every operation, anyone else none.
/// </summary>
public sealed class AuthorizationToken
{
    public static readonly AuthorizationToken NotSet = new(false);
    public static readonly AuthorizationToken Administrator = new(true);

    private readonly bool _isAdministrator;

    /// <summary>
    /// Being private, it leaves NotSet and Administrator as the only two instances.
    /// </summary>
    private AuthorizationToken(bool isAdministrator)
    {
        _isAdministrator = isAdministrator;
    }

    public bool IsAuthorized(Operation operation)
    {
        // The operation is not read here; it only names the operation in AssertAuthorized's
        // exception message.
        return _isAdministrator;
    }

    public void AssertAuthorized(Operation operation)
    {
        if (IsAuthorized(operation) == false)
        {
            throw new SecurityException($"The operation {operation} is not authorized.");
        }
    }
}
