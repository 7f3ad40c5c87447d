namespace Oblatix.ManicTime.Server.Resources.V3;

public class V3Link
{
    public string Rel { get; set; } = "";
    public string Href { get; set; } = "";

    /// <summary>
    /// Rel and Href are stored as given, without any check.
    /// </summary>
    public static V3Link Create(string rel, string href)
    {
        return new V3Link { Rel = rel, Href = href };
    }
}
