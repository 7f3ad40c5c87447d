using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Users;

/// <summary>
/// A user as the user management list shows it.
/// </summary>
public record UserManagementUserModel(int UserId, string Username, string DisplayName, string? Email, bool IsArchived, bool IsLocked)
{
    public static UserManagementUserModel Create(ServerUser user)
    {
        return new(user.UserId, user.Username, user.DisplayName, user.Email, user.IsArchived, user.LockSecret != null);
    }
}
