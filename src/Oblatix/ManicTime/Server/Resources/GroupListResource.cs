namespace Oblatix.ManicTime.Server.Resources;

/// <summary>
/// List of groups of a legacy timeline, named by their ids.
/// </summary>
public class GroupListResource
{
    public string? Color { get; set; }
    public string[] GroupIds { get; set; } = [];
}
