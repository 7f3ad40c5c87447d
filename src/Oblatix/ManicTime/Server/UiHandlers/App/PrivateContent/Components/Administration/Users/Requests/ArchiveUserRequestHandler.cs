/*
 * Archives a user on request. It returns quietly when user editing is off or the user id is
 * unknown. Otherwise it checks the caller's Delete permission and per-user Archive permission,
 * optionally removes the server Administrator role, then saves the archived user. The steps run in
 * order, and any throw stops the rest.
 */
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Shared.Util;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Users.Requests;

public class ArchiveUserRequestHandler(
    IUserDatabase userDatabase,
    IUserService userService,
    IAuthorizationTokenAccessor authorizationTokenAccessor,
    IUserAccessor userAccessor,
    ServerRoleDatabase serverRoleDatabase)
    : IRequestHandler<ArchiveUserRequest, Unit>
{
    public async Task<Unit> Handle(ArchiveUserRequest request, CancellationToken cancellationToken)
    {
        if (!userService.CanEditUsers)
        {
            return Unit.Value;
        }

        authorizationTokenAccessor.Token.AssertAuthorized(Operation.Delete);

        var serverUser = await userDatabase.GetUserAsync(request.UserId, cancellationToken).ConfigureAwait(false);
        if (serverUser == null)
        {
            return Unit.Value;
        }

        // Asks the user service whether the current user may archive this target user. A false
        // result throws, unlike the missing-user case above, which returns silently.
        var isAllowed = await userService.CheckAllowedOperationsAsync(
            serverUser,
            userAccessor.User.UserId,
            ServerUserOperation.Archive,
            cancellationToken);

        if (!isAllowed)
        {
            throw new System.Security.SecurityException(
                $"Current user is not allowed to archive user with id {serverUser.UserId}");
        }

        if (!request.KeepUserAsAdministrator)
        {
            // This runs before the save, so if role removal throws, the user is not archived.
            await serverRoleDatabase.RemoveMembersAsync(
                    new ResourceRoleKey(ResourceKey.Server, Security.ServerRoles.ServerRole.Administrator.ServerRoleId),
                    cancellationToken,
                    serverUser.UserId)
                .ConfigureAwait(false);
        }

        await userDatabase.SaveAsync(serverUser.Archive(), cancellationToken).ConfigureAwait(false);

        return Unit.Value;
    }
}
