namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

/// <summary>
/// The settings file that clients are deployed with.
/// </summary>
public class DeploymentFileDto
{
    public ClientSettingsServerDto? Server { get; set; }

    /// <summary>
    /// "forbid" keeps a client from overriding these settings.
    /// </summary>
    public string? _override { get; set; }
}

public class ClientSettingsServerDto
{
    public string? Url { get; set; }
    public string? Password { get; set; }
}

public enum ClientValidStatus
{
    Valid,
    Invalid,
    Locked,
}
