using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Settings;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// Sets the request's user context from the authenticated principal: the user found by its key,
/// an administrator's token for a member of the server's Administrator role.
/// </summary>
public class UserContextMiddleware(RequestDelegate next)
{
    public async Task Invoke(HttpContext context, IUserDatabase userDatabase, ServerRoleDatabase serverRoleDatabase, IUserContextScopeFactory userContextScopeFactory)
    {
        var userKey = context.User.FindFirstValue(ClaimTypes.NameIdentifier);
        var user = userKey == null
            ? null
            : (await userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey("ManicTime", userKey), context.RequestAborted)).SingleOrDefault();

        if (user == null)
        {
            await next(context);
            return;
        }

        var isAdministrator = await serverRoleDatabase.IsMemberAsync(
            new ResourceRoleKey(ResourceKey.Server, ServerRole.Administrator.ServerRoleId), user.UserId, context.RequestAborted);

        using (userContextScopeFactory.Create(new UserContext(user, isAdministrator ? AuthorizationToken.Administrator : AuthorizationToken.NotSet, SettingsScopes.User(user.UserId))))
        {
            await next(context);
        }
    }
}
