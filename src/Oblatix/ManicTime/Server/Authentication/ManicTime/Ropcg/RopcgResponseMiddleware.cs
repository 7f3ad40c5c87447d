/*
 * Runs after the rest of the pipeline. When a 401 response has not yet started and carries
 * WWW-Authenticate exactly "Bearer", it writes a V3HomeResource body whose single link points to
 * the token endpoint. The first Newtonsoft JSON output formatter in MvcOptions serializes that
 * body, taking its content type from the request headers when one matches.
 */
using System.Net;
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Oblatix.ManicTime.Server.Links;
using Oblatix.ManicTime.Server.Resources.V3;

namespace Oblatix.ManicTime.Server.Authentication.ManicTime.Ropcg;

public class RopcgResponseMiddleware
{
    private readonly RequestDelegate _next;

    public RopcgResponseMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task Invoke(
        HttpContext context,
        IUris uris,
        IOptions<MvcOptions> options,
        IHttpResponseStreamWriterFactory writerFactory)
    {
        // The rest of the pipeline runs first, because only its final status and headers decide
        // whether a body is added.
        await _next(context);

        if (context.Response.Headers[HeaderNames.WWWAuthenticate] == RopcgContants.TokenTypes.Bearer)
        {
            var response = context.Response;
            // HasStarted prevents writing once the response has begun to be sent.
            if (response?.StatusCode == (int)HttpStatusCode.Unauthorized && !response.HasStarted)
            {
                var data = new V3HomeResource
                {
                    Links =
                    [
                        V3Link.Create("manictime/token", uris.Token())
                    ]
                };

                // First throws if no NewtonsoftJsonOutputFormatter is registered.
                var formatter = options.Value.OutputFormatters.OfType<NewtonsoftJsonOutputFormatter>().First();

                var formatterContext = new OutputFormatterWriteContext(
                    context.Response.HttpContext,
                    writerFactory.CreateWriter,
                    typeof(V3HomeResource),
                    data);

                // Accept takes precedence over Content-Type. "text/html, application/json" splits
                // into two trimmed entries, and the first type in the formatter's own list that
                // equals one of them, ignoring case, is chosen. An entry with parameters such as
                // ";q=0.9" never matches.
                var acceptHeader =
                    context.Request.Headers[HeaderNames.Accept].FirstOrDefault() ??
                    context.Request.Headers[HeaderNames.ContentType].FirstOrDefault() ?? "";
                var mediaTypes = acceptHeader.Split(',').Select(a => a.Trim());

                var supportedMediaType =
                    formatter.SupportedMediaTypes.FirstOrDefault(a =>
                        mediaTypes.Any(smt => smt.Equals(a, StringComparison.OrdinalIgnoreCase)));
                // When no entry matches, ContentType is left as the context set it.
                if (supportedMediaType != null)
                {
                    formatterContext.ContentType = new StringSegment(supportedMediaType);
                }

                await formatter.WriteAsync(formatterContext);
            }
        }
    }
}
