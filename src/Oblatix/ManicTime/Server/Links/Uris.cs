/*
 * Builds the absolute token address from the current request's scheme, host and base path,
 * followed by the configured TokenPath.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Oblatix.ManicTime.Server.Authentication.ManicTime.Ropcg;

namespace Oblatix.ManicTime.Server.Links;

public class Uris(IHttpContextAccessor httpContextAccessor, IOptions<RopcgOptions> ropcgOptions) : IUris
{
    public string Token()
    {
        // Needs a current HTTP request; outside one, HttpContext is null and this throws.
        var request = httpContextAccessor.HttpContext!.Request;

        return $"{request.Scheme}://{request.Host}{request.PathBase}{ropcgOptions.Value.TokenPath}";
    }
}
