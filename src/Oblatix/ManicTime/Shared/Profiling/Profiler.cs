using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Shared.Profiling;

/// <summary>
/// Measures a piece of work: the scope that <see cref="Task"/> gives logs its duration when it is
/// disposed.
/// </summary>
public static class Profiler
{
    public static IDisposable Task([CallerMemberName] string? name = null, string? details = null)
    {
        return new Scope(name, details, Stopwatch.GetTimestamp());
    }

    private sealed class Scope(string? name, string? details, long started) : IDisposable
    {
        public void Dispose()
        {
            ApplicationLog.LoggerFactory.CreateLogger(nameof(Profiler)).LogDebug("{Name} ({Details}) took {Milliseconds} ms", name, details, Stopwatch.GetElapsedTime(started).TotalMilliseconds);
        }
    }
}
