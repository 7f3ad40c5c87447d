namespace Oblatix.ManicTime.Shared.Ui;

/// <summary>
/// Serves the request at the UI's request endpoint, to callers with the given access.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class UiRequestAttribute(UiRequestAccess access = UiRequestAccess.Authenticated) : Attribute
{
    public UiRequestAccess Access { get; set; } = access;
}

/// <summary>
/// Both need a signed-in user.
/// </summary>
public enum UiRequestAccess
{
    Authenticated,
    Private,
}
