namespace Oblatix.ManicTime.Server.Resources.V3;

/// <summary>
/// Entry point of the API: the links a client follows.
/// </summary>
public class V3HomeResource
{
    public List<V3Link> Links { get; set; } = [];
}
