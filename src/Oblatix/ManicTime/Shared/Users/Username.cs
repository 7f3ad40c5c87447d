namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// A user's name as entered, without surrounding white space; read as a string.
/// </summary>
public sealed record Username
{
    private Username(string value)
    {
        Value = value;
    }

    public string Value { get; }

    public static Username New(string value) => new(value.Trim());

    public static implicit operator string(Username username) => username.Value;

    public override string ToString() => Value;
}
