namespace Oblatix.ManicTime.Server.Links;

/// <summary>
/// Absolute addresses of the server's endpoints for the current request.
/// </summary>
public interface IUris
{
    string Token();
}
