/*
 * Gives signed-in users a POST endpoint that merges a timeline, chosen by its key, into the
 * server's tag timeline.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.ManicTime.Shared;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.MyTimelines;

[Route("ui-api/myTimelines")]
[Authorize]
public class MyTimelinesController(MyTimelinesControllerService myTimelinesControllerService) : Controller
{
    [HttpPost("merge")]
    public async Task<IActionResult> Merge(string timelineKey, CancellationToken cancellationToken)
    {
        try
        {
            await myTimelinesControllerService.MergeTimelineIntoServerTagTimelineAsync(timelineKey, cancellationToken);

            return Ok();
        }
        catch (NotFoundException exception)
        {
            // An unknown timeline gives 404 and a rejected merge gives 400, each carrying the
            // exception's message. Other exceptions propagate.
            return NotFound(exception.Message);
        }
        catch (OperationValidationException exception)
        {
            return BadRequest(exception.Message);
        }
    }
}
