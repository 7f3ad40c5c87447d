/*
 * Telemetry processor placed ahead of sampling that sets selected items to a 100 percent sampling
 * rate and then passes every item on unchanged otherwise. An item is selected when it supports
 * sampling and is either a trace at or above the configured minimum severity or carries a
 * CategoryName property starting with a configured prefix. Each rule is off when its setting is
 * null, and the category rule is also off when the list is empty.
 */
using Oblatix.ManicTime.Shared.Helpers;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace Oblatix.ManicTime.Server.AppInsights;

public class ExtendedSamplingTelemetryProcessor : ITelemetryProcessor
{
    private readonly ITelemetryProcessor _next;
    private readonly string[]? _excludedCategories;
    private readonly SeverityLevel? _excludedMinSeverityLevel;

    public ExtendedSamplingTelemetryProcessor(ITelemetryProcessor next, string[]? excludedCategories, SeverityLevel? excludedMinSeverityLevel)
    {
        // Only the next processor is required; both filters may be null.
        _next = next ?? throw new ArgumentNullException(nameof(next));
        _excludedCategories = excludedCategories;
        _excludedMinSeverityLevel = excludedMinSeverityLevel;
    }

    public void Process(ITelemetry telemetry)
    {
        if (telemetry is ISupportSampling supportSampling)
        {
            if (IsExcludedSeverityLevel(telemetry) || IsExcludedCategory(telemetry))
            {
                supportSampling.SamplingPercentage = 100;
            }
        }

        _next.Process(telemetry);
    }

    private bool IsExcludedSeverityLevel(ITelemetry telemetry)
    {
        if (_excludedMinSeverityLevel != null)
        {
            if (telemetry is TraceTelemetry traceTelemetry)
            {
                // E.g. a minimum of Warning selects Warning, Error and Critical traces; a trace
                // with no severity compares false.
                return traceTelemetry.SeverityLevel >= _excludedMinSeverityLevel;
            }
        }

        return false;
    }

    private bool IsExcludedCategory(ITelemetry telemetry)
    {
        if (_excludedCategories?.Any() == true)
        {
            if (telemetry is ISupportProperties supportProperties)
            {
                if (supportProperties.Properties.TryGetValue("CategoryName", out var categoryName))
                {
                    // Items with no category, or a blank one, never match.
                    if (string.IsNullOrWhiteSpace(categoryName) == false)
                    {
                        // Prefix match ignoring case, so the entry "Oblatix" also keeps
                        // "Oblatix.ManicTime.Server".
                        return _excludedCategories.Any(category => categoryName.StartsWith(category, StringComparison.OrdinalIgnoreCase));
                    }
                }
            }
        }

        return false;
    }
}
