using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;

namespace Oblatix.ManicTime.Server.Controllers.Api;

public static class ApiHelper
{
    /// <summary>
    /// A request whose Accept header does not ask for text/html comes from a program, not a browser.
    /// </summary>
    public static bool IsNonBrowserRequest(HttpRequest request)
    {
        return request.Headers[HeaderNames.Accept].Any(accept => accept?.Contains("text/html", StringComparison.OrdinalIgnoreCase) == true) == false;
    }
}
