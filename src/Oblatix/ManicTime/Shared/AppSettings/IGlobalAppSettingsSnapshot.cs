namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// A read-only view of one settings scope, beside the server-level values from configuration.
/// </summary>
public interface IGlobalAppSettingsSnapshot
{
    string DataDir();

    /// <summary>
    /// How users sign in: "ManicTime", "Windows" or "OpenIdConnect".
    /// </summary>
    string AuthenticationType();

    /// <summary>
    /// Whether one server serves many tenants.
    /// </summary>
    bool MultitenancyEnabled();

    /// <summary>
    /// The value at a dotted path such as "automaticCategoryAssignment.apiKey", or default when
    /// nothing is stored there.
    /// </summary>
    T? Get<T>(string path);
}
