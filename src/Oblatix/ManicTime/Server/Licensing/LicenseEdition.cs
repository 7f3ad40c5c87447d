/// <summary>
/// Edition of a licence key kept in the settings.
/// </summary>
internal enum LicenseEdition
{
    None,
    Trial,
    Licensed,
    Registered,
}
