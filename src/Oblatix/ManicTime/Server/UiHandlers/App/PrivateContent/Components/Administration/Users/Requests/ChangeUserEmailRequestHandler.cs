/*
 * Changes a user's email after two gates: the authentication type read from a settings snapshot
 * must not be OpenIdConnect, and the caller's token must allow Edit. The user service then makes
 * the change.
 */
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Shared.Util;
using Microsoft.Extensions.Options;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Users.Requests;

public class ChangeUserEmailRequestHandler(
    IAuthorizationTokenAccessor authorizationTokenAccessor,
    IUserService userService,
    GlobalAppSettings globalAppSettings)
    : IRequestHandler<ChangeUserEmailRequest, Unit>
{
    public async Task<Unit> Handle(ChangeUserEmailRequest request, CancellationToken cancellationToken)
    {
        var snapshot = globalAppSettings.GetSnapshot();
        var currentAuthenticationType = snapshot.AuthenticationType();
        // This is an exact, case-sensitive string match, and it comes before the permission check,
        // so under OpenIdConnect every caller gets InvalidOperationException.
        if (currentAuthenticationType == "OpenIdConnect")
        {
            throw new InvalidOperationException("Changing user email is not allowed with OpenIdConnect authentication.");
        }
        
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.Edit);

        await userService.ChangeUserEmailAsync(request.UserId, request.NewEmail, cancellationToken).ConfigureAwait(false);

        return Unit.Value;
    }
}
