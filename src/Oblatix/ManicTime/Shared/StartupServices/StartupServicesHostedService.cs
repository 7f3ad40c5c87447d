/*
 * Hooks startup services into the host lifecycle. StartedAsync starts them one at a time in
 * registration order and pushes each one onto a stack after its StartAsync returns. StoppingAsync
 * pops and stops them, so the last one started stops first. A service whose start throws is never
 * pushed, so it is not stopped, and the remaining lifecycle hooks do nothing.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Shared.StartupServices;

/// <summary>
/// Starts every registered <see cref="IStartupService"/> after the host has started, and stops the
/// started ones, in reverse order, when it stops.
/// </summary>
public class StartupServicesHostedService(IEnumerable<IStartupService> startupServices, ILogger<StartupServicesHostedService> logger)
    : IHostedLifecycleService
{
    private readonly Stack<IStartupService> _started = new();

    public async Task StartedAsync(CancellationToken cancellationToken)
    {
        foreach (var startupService in startupServices)
        {
            var result = await startupService.StartAsync(cancellationToken);
            _started.Push(startupService);
            logger.LogInformation("{StartupService} started: {Result}", startupService.GetType().Name, result);
        }
    }

    public async Task StoppingAsync(CancellationToken cancellationToken)
    {
        // Popping empties the stack, so a second stop call stops nothing.
        while (_started.TryPop(out var startupService))
        {
            await startupService.StopAsync(cancellationToken);
        }
    }

    public Task StartingAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public Task StartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public Task StoppedAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
