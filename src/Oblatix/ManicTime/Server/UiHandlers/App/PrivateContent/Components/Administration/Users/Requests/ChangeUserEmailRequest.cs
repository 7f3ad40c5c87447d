using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Users.Requests;

/// <summary>
/// Handled as a UI request; the reply carries no value.
/// </summary>
[UiRequest]
public record ChangeUserEmailRequest(int UserId, string? NewEmail) : IRequest<Unit>;
