using Microsoft.AspNetCore.Identity;

namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// Hashes users' passwords and checks a password against a stored hash.
/// </summary>
public class PasswordHasher
{
    private readonly PasswordHasher<object> _hasher = new();

    public string HashPassword(string password)
    {
        return _hasher.HashPassword(this, password);
    }

    public bool VerifyHashedPassword(string? hashedPassword, string password)
    {
        return string.IsNullOrEmpty(hashedPassword) == false
            && _hasher.VerifyHashedPassword(this, hashedPassword, password) != PasswordVerificationResult.Failed;
    }
}
