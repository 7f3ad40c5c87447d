namespace Oblatix.ManicTime.Shared.Security;

/// <summary>
/// What a signed-in user may be authorized to do.
/// </summary>
public enum Operation
{
    ManageSettings,
    ViewSettings,
    GetLicenseKey,
    Edit,
    Delete,
    ImportTags,
}
