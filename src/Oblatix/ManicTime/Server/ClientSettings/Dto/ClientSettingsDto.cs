using Newtonsoft.Json;

namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

/// <summary>
/// Settings handed to the clients; Global is a JSON document of named sections.
/// </summary>
public record ClientSettingsDto(string? Global)
{
    public ClientSettingsGlobalDto? DeserializeGlobal()
    {
        return Global == null ? null : JsonConvert.DeserializeObject<ClientSettingsGlobalDto>(Global);
    }
}

/// <summary>
/// The sections of <see cref="ClientSettingsDto.Global"/> that the server reads.
/// </summary>
public class ClientSettingsGlobalDto
{
    [JsonProperty(nameof(ClientSettingsLicensingDto))]
    public ClientSettingsLicensingDto? Licensing { get; set; }
}
