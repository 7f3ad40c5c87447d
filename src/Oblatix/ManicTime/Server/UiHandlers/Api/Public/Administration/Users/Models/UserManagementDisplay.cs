using Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Users;

namespace Oblatix.ManicTime.Server.UiHandlers.Api.Public.Administration.Users.Models;

/// <summary>
/// A managed user as the user management page displays it: the list's model of the user.
/// </summary>
public record UserManagementDisplay : UserManagementUserModel
{
    public UserManagementDisplay(UserManagementUserModel model) : base(model)
    {
    }
}
