namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// How a user signs in: "ManicTime", "Windows", "Local" or "OpenIdConnect"; read as a string.
/// </summary>
public readonly record struct ServerUserType(string Value)
{
    public static implicit operator string(ServerUserType userType) => userType.Value;

    public static implicit operator ServerUserType(string value) => new(value);

    public override string ToString() => Value;
}
