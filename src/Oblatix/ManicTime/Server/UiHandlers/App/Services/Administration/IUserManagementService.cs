using Oblatix.ManicTime.Server.UiHandlers.Api.Public.Administration.Users.Models;
using Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Users;
using Oblatix.ManicTime.Shared.Users.Caching;

namespace Oblatix.ManicTime.Server.UiHandlers.App.Services.Administration;

public interface IUserManagementService
{
    /// <summary>
    /// The user that is not deleted and has the username, ignoring case; null when there is none.
    /// </summary>
    UserManagementDisplay? GetUserManagementUserByUsername(string username);
}

public class UserManagementService(UserCache userCache) : IUserManagementService
{
    public UserManagementDisplay? GetUserManagementUserByUsername(string username)
    {
        var user = userCache.GetAll().FirstOrDefault(user => user.Deleted == false && string.Equals(user.Username, username, StringComparison.OrdinalIgnoreCase));

        return user == null ? null : new UserManagementDisplay(UserManagementUserModel.Create(user));
    }
}
