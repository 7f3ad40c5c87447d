using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Users.Requests;

/// <summary>
/// Archives the user; the user stays an administrator only when KeepUserAsAdministrator is set.
/// </summary>
[UiRequest]
public record ArchiveUserRequest(int UserId, bool KeepUserAsAdministrator) : IRequest<Unit>;
