namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// Changes a copy of one settings scope; nothing is stored until <see cref="CommitAsync"/>.
/// Disposing it lets the next updater of the scope in.
/// </summary>
public interface IGlobalAppSettingsUpdater : IGlobalAppSettingsSnapshot, IDisposable
{
    void Set(string path, object? value);

    Task CommitAsync(CancellationToken cancellationToken = default);
}
