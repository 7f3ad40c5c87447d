/*
 * Response record that carries a single UserManagementUserModel, the created user, back to the
 * caller of a create-user request.
 */
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Ui;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Shared.Util;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Users.Requests;

public record CreateUserResponse(UserManagementUserModel CreatedUser);
