using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Shared.Helpers;

namespace Oblatix.ManicTime.Shared.Workplaces.Settings;

/// <summary>
/// How a workplace is recognised: by the external or by the local IP address.
/// </summary>
public enum WorkplaceRuleType
{
    ExternalIpAddress,
    LocalIpAddress,
}

public static class WorkplaceSettingsFormatter
{
    public static string FormatWorkplaceRuleType(WorkplaceRuleType ruleType) => ruleType.ToString().ToCamelCase();

    /// <summary>
    /// Reads an IPv4 address in four decimal parts or an IPv6 address, optionally followed by a
    /// prefix length ("192.0.2.0/24"); a failure is logged when a logger is given.
    /// </summary>
    public static bool TryParseIpAddress(string? text, out IPAddress? address, out int? prefixLength, ILogger? logger)
    {
        address = null;
        prefixLength = null;
        var parts = (text ?? "").Split('/');
        if (parts.Length <= 2 && IPAddress.TryParse(parts[0], out var parsed)
            && (parsed.AddressFamily != AddressFamily.InterNetwork || parts[0].Split('.').Length == 4))
        {
            var maxPrefixLength = parsed.AddressFamily == AddressFamily.InterNetwork ? 32 : 128;
            int? prefix = parts.Length == 2 && int.TryParse(parts[1], out var value) && value >= 0 && value <= maxPrefixLength ? value : null;
            if (parts.Length == 1 || prefix != null)
            {
                address = parsed;
                prefixLength = prefix;
                return true;
            }
        }

        logger?.LogDebug("{Text} is not an IP address", text);
        return false;
    }
}
