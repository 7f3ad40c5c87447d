using Oblatix.ManicTime.Shared.AsyncHelpers;

namespace Oblatix.ManicTime.Shared.Timelines.Locking;

/// <summary>
/// One lock per timeline key, held while a timeline is updated.
/// </summary>
public class TimelineLockService
{
    private readonly AsyncLockWithKey _locks = new(false);

    /// <summary>
    /// Waits for the timeline's lock; throws <see cref="TimeoutException"/> when it is not free within
    /// <paramref name="timeout"/>.
    /// </summary>
    public Task<IDisposable> LockTimelineForUpdateAsync(string timelineKey, TimeSpan timeout, CancellationToken cancellationToken)
    {
        return _locks.LockAsync(timelineKey, cancellationToken, timeout);
    }
}
