/*
 * Options bound for telemetry sampling; a null Percentage disables the whole setup in
 * ConfigureAppInsights.
 */
using Microsoft.ApplicationInsights.DataContracts;

namespace Oblatix.ManicTime.Server.AppInsights;
public class AppInsightsSamplingSettings
{
    public double? Percentage { get; set; }
    public string[]? ExcludedTypes { get; set; }
    public string[]? ExcludedCategories { get; set; }
    public SeverityLevel? ExcludedMinSeverityLevel { get; set; }
}
