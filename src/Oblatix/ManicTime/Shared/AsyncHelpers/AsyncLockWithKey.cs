namespace Oblatix.ManicTime.Shared.AsyncHelpers;

/// <summary>
/// One asynchronous lock per key: holders of the same key wait for each other, other keys do not.
/// </summary>
public class AsyncLockWithKey(bool ignoreCase)
{
    private readonly Dictionary<string, (SemaphoreSlim Semaphore, int Users)> _locks = new(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);

    /// <summary>
    /// Waits for the key's lock, at most <paramref name="timeout"/> when one is given, then throws
    /// <see cref="TimeoutException"/>.
    /// </summary>
    public async Task<IDisposable> LockAsync(string key, CancellationToken cancellationToken, TimeSpan? timeout = null)
    {
        SemaphoreSlim semaphore;
        lock (_locks)
        {
            var entry = _locks.TryGetValue(key, out var existing) ? existing : (Semaphore: new SemaphoreSlim(1, 1), Users: 0);
            _locks[key] = (entry.Semaphore, entry.Users + 1);
            semaphore = entry.Semaphore;
        }

        try
        {
            if (await semaphore.WaitAsync(timeout ?? Timeout.InfiniteTimeSpan, cancellationToken).ConfigureAwait(false) == false)
                throw new TimeoutException($"The lock of {key} was not free in time.");
        }
        catch
        {
            Leave(key, release: false);
            throw;
        }

        return new Releaser(() => Leave(key, release: true));
    }

    private void Leave(string key, bool release)
    {
        lock (_locks)
        {
            var entry = _locks[key];
            if (release)
                entry.Semaphore.Release();
            if (entry.Users == 1)
                _locks.Remove(key);
            else
                _locks[key] = (entry.Semaphore, entry.Users - 1);
        }
    }

    private sealed class Releaser(Action release) : IDisposable
    {
        public void Dispose() => release();
    }
}
