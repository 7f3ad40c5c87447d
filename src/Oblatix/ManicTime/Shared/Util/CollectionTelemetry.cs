using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Profiling;

namespace Oblatix.ManicTime.Shared.Util;

public static class CollectionTelemetry
{
    /// <summary>
    /// Measures the work on a collection while debug logging is on; otherwise gives null.
    /// </summary>
    public static IDisposable? EnterScopeIfEnabled(string name)
    {
        return ApplicationLog.LoggerFactory.CreateLogger(nameof(CollectionTelemetry)).IsEnabled(LogLevel.Debug) ? Profiler.Task(name) : null;
    }
}
