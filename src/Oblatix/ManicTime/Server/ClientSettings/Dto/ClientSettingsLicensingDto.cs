namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

/// <summary>
/// The licence in the clients' settings, as HOLDER-NAME:HOLDER-EMAIL; saved under the section name
/// ClientSettingsLicensingDto.
/// </summary>
public class ClientSettingsLicensingDto
{
    public string? License { get; set; }
}
