/*
 * Checks two parts of host startup. The first is the Application Insights sampling processor the
 * server registers, and which items it exempts from sampling. The second is that a registered
 * IStartupService is started when the host is built and stopped when the host is disposed.
 */
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Server.AppInsights;
using Oblatix.ManicTime.Shared.StartupServices;

namespace Server.Tests;

public class StartupTests
{
    [Fact]
    public void Sampling_keeps_warnings_and_excluded_categories()
    {
        using var factory = new ServerFactory();
        var configuration = factory.Services.GetRequiredService<TelemetryConfiguration>();
        // Single() fails the test unless exactly one such processor is registered.
        var processor = configuration.DefaultTelemetrySink.TelemetryProcessors.OfType<ExtendedSamplingTelemetryProcessor>().Single();

        var warning = new TraceTelemetry("w", SeverityLevel.Warning);
        var information = new TraceTelemetry("i", SeverityLevel.Information);
        var excluded = new TraceTelemetry("c", SeverityLevel.Information) { Properties = { ["CategoryName"] = "oblatix.ManicTime.Server" } };
        var otherCategory = new TraceTelemetry("o", SeverityLevel.Information) { Properties = { ["CategoryName"] = "Microsoft.AspNetCore" } };
        var request = new RequestTelemetry { Properties = { ["CategoryName"] = "Microsoft" } };
        ITelemetry[] items = [warning, information, excluded, otherCategory, request];
        foreach (var item in items)
            processor.Process(item);

        // Traced percentages: the warning is kept at 100 and the information trace is sampled at
        // 50. The server's own category stays at 100 even though it is written here in a different
        // case than its namespace. The ASP.NET Core category and the request telemetry are sampled
        // at 50.
        Assert.Equal([100, 50, 100, 50, 50], items.Select(item => ((ISupportSampling)item).SamplingPercentage));
    }

    [Fact]
    public async Task Startup_services_start_after_the_host_and_stop_with_it()
    {
        var startupService = new RecordingStartupService();
        var factory = new ServerFactory
        {
            Configure = builder => builder.ConfigureTestServices(services => services.AddSingleton<IStartupService>(startupService))
        };

        // Reading Services builds and starts the host, which is when StartAsync runs.
        _ = factory.Services;
        Assert.Equal(["start"], startupService.Calls);

        // The factory is disposed by hand here, not with await using, so StopAsync can be checked
        // to run exactly once and after start.
        await factory.DisposeAsync();
        Assert.Equal(["start", "stop"], startupService.Calls);
    }

    /// <summary>
    /// Records the order of calls. Both methods complete at once, so the host never waits on this
    /// service.
    /// </summary>
    private sealed class RecordingStartupService : IStartupService
    {
        public List<string> Calls { get; } = [];

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            Calls.Add("start");
            return Task.FromResult(StartupServiceStartResult.Completed);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            Calls.Add("stop");
            return Task.CompletedTask;
        }
    }
}
