/*
 * Sets up Application Insights sampling from the bound AppInsightsSamplingSettings once the app's
 * services are built. When the percentage is within 0 to 100, it may add the extended processor,
 * then adds the standard sampling step, builds the processor chain and logs the settings as JSON.
 * Otherwise telemetry processing is left as it was.
 */
using Microsoft.ApplicationInsights.AspNetCore.Extensions;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Shared;
using Microsoft.AspNetCore.Builder;

namespace Oblatix.ManicTime.Server.AppInsights;

public static class AppInsightsConfigurationExtensions
{
    public static IApplicationBuilder ConfigureAppInsights(this IApplicationBuilder app)
    {
        var settings = app.ApplicationServices.GetService<Microsoft.Extensions.Options.IOptions<AppInsightsSamplingSettings>>()!.Value;

        // A null Percentage fails both comparisons, so leaving it unset turns sampling off, as
        // does an out-of-range value such as 150.
        if (settings.Percentage >= 0 && settings.Percentage <= 100)
        {
            var telemetryConfiguration = app.ApplicationServices.GetService<TelemetryConfiguration>()!;

            var builder = telemetryConfiguration.DefaultTelemetrySink.TelemetryProcessorChainBuilder;

            // Added before sampling, so it sees and marks items first.
            if (settings.ExcludedCategories != null || settings.ExcludedMinSeverityLevel != null)
            {
                builder.Use(next => new ExtendedSamplingTelemetryProcessor(next, settings.ExcludedCategories, settings.ExcludedMinSeverityLevel));
            }

            var commaSeparatedExcludeTypes = settings.ExcludedTypes == null ? null : string.Join(",", settings.ExcludedTypes);

            builder.UseSampling(settings.Percentage!.Value, excludedTypes: commaSeparatedExcludeTypes);

            builder.Build();

            var logger = app.ApplicationServices.GetService<ILoggerFactory>()!.CreateLogger(typeof(AppInsightsConfigurationExtensions).FullName!);

            logger.LogInformation($"Sampling enabled: {settings.ToJson()}");
        }

        return app;
    }
}
