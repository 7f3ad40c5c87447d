namespace Oblatix.ManicTime.Server.Resources;

/// <summary>
/// Folder of a legacy timeline, as the legacy API gives it.
/// </summary>
public class FolderResource
{
    public string? DisplayName { get; set; }
    public string? Color { get; set; }
    public string? DisplayKey { get; set; }
}
