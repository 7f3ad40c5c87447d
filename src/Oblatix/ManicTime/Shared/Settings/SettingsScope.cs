namespace Oblatix.ManicTime.Shared.Settings;

/// <summary>
/// A scope of settings: Global, or a type such as "User" with the id it belongs to.
/// </summary>
public record SettingsScope(string Type, string? Id)
{
    public string Key => Id == null ? Type : Type + "." + Id;
}

public static class SettingsScopes
{
    public static readonly SettingsScope Global = new("Global", null);

    public static SettingsScope User(int userId) => new("User", userId.ToString());
}

public static class DefaultSettingsReader
{
    public static class UserSpecific
    {
        /// <summary>
        /// The user id under which settings for all users are kept.
        /// </summary>
        public const int KeyForAllUsers = 0;
    }
}
