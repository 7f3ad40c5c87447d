using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Shared.Logging;

/// <summary>
/// The application's log to the console, for code that the web host does not build. It lives as
/// long as the process.
/// </summary>
public static class ApplicationLog
{
    public static ILoggerFactory LoggerFactory { get; } = Microsoft.Extensions.Logging.LoggerFactory.Create(logging => logging.AddConsole());

    public static void WriteInfo(string message)
    {
        LoggerFactory.CreateLogger(nameof(ApplicationLog)).LogInformation("{Message}", message);
    }
}
