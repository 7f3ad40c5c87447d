namespace Oblatix.ManicTime.Shared.StartupServices;

/// <summary>
/// A service that the server starts once it has started and stops when it shuts down.
/// </summary>
public interface IStartupService
{
    Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken);

    Task StopAsync(CancellationToken cancellationToken);
}

public enum StartupServiceStartResult
{
    Completed,
}
