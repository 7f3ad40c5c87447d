namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// Changes a copy of one settings scope; nothing is stored until <see cref="CommitAsync"/>.
/// Disposing it lets the next updater of the scope in.
/// </summary>
public interface IGlobalAppSettingsUpdater : IGlobalAppSettingsSnapshot, IDisposable
{
    void Set(string path, object? value);

    /// <summary>
    /// The names of the values at the top of the scope's document.
    /// </summary>
    IReadOnlyList<string> GetAllRootKeys();

    /// <summary>
    /// Removes the value at a dotted path; false when there was none.
    /// </summary>
    bool Delete(string path);

    Task CommitAsync(CancellationToken cancellationToken = default);
}
