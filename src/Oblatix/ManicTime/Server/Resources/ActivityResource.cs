namespace Oblatix.ManicTime.Server.Resources;

/// <summary>
/// Activity of a legacy timeline; TextData holds its extra values as XML.
/// </summary>
public class ActivityResource
{
    public string? DisplayName { get; set; }
    public DateTimeOffset? StartTime { get; set; }
    public DateTimeOffset? EndTime { get; set; }
    public string? GroupId { get; set; }
    public string? GroupListId { get; set; }
    public bool? IsActive { get; set; }
    public string TextData { get; set; } = "";
}
