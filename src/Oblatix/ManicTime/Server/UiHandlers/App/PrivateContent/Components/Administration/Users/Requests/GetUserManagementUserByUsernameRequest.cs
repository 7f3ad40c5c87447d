/*
 * Looks up one user by username for a private UI request, passing the name to the user management
 * service and returning whatever it gives back, which may be null, inside a response record.
 */
using Oblatix.ManicTime.Server.UiHandlers.Api.Public.Administration.Users.Models;
using Oblatix.ManicTime.Server.UiHandlers.App.Services.Administration;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Users.Requests;

/// <summary>
/// Marked private, so it is only meant for the signed-in part of the UI.
/// </summary>
[UiRequest(Access = UiRequestAccess.Private)]
public record GetUserManagementUserByUsernameRequest(string Username) : IRequest<GetUserManagementUserByUsernameResponse>;

/// <summary>
/// User is nullable, so callers must handle a response with no user.
/// </summary>
public record GetUserManagementUserByUsernameResponse(UserManagementDisplay? User);

public class GetUserManagementUserByUsernameRequestHandler(IUserManagementService userManagementService) : IRequestHandler<GetUserManagementUserByUsernameRequest, GetUserManagementUserByUsernameResponse>
{
    public Task<GetUserManagementUserByUsernameResponse> Handle(GetUserManagementUserByUsernameRequest request, CancellationToken cancellationToken)
    {
        // The service call is synchronous, so the result is wrapped in an already completed task.
        return Task.FromResult(new GetUserManagementUserByUsernameResponse(userManagementService.GetUserManagementUserByUsername(request.Username)));
    }
}
