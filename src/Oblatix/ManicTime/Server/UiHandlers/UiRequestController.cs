using System.Reflection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.UiHandlers;

/// <summary>
/// The UI's request endpoint: the JSON body is the request named by the address, the answer is its
/// handler's response. Only requests marked with <see cref="UiRequestAttribute"/> are served, and
/// only to a signed-in caller.
/// </summary>
[Route("ui-api/request")]
[Authorize]
public class UiRequestController : Controller
{
    private static readonly Dictionary<string, (Type Request, Type Response)> Requests = typeof(UiRequestController).Assembly.GetTypes()
        .Where(type => type.GetCustomAttribute<UiRequestAttribute>() != null)
        .SelectMany(type => type.GetInterfaces()
            .Where(contract => contract.IsGenericType && contract.GetGenericTypeDefinition() == typeof(IRequest<>))
            .Select(contract => (Request: type, Response: contract.GetGenericArguments()[0])))
        .ToDictionary(request => request.Request.Name);

    [HttpPost("{name}")]
    public async Task<IActionResult> Post(string name, CancellationToken cancellationToken)
    {
        if (Requests.TryGetValue(name, out var types) == false)
            return NotFound();

        using var reader = new StreamReader(Request.Body);
        var request = JsonConvert.DeserializeObject(await reader.ReadToEndAsync(cancellationToken), types.Request)!;
        dynamic handler = HttpContext.RequestServices.GetRequiredService(typeof(IRequestHandler<,>).MakeGenericType(types.Request, types.Response));

        return Ok(await handler.Handle((dynamic)request, cancellationToken));
    }
}
