namespace Oblatix.ManicTime.Server.Database;

/// <summary>
/// Work on the database whose tracked changes are stored by <see cref="CommitAsync"/>.
/// </summary>
public interface IDatabaseUnitOfWork : IDisposable
{
    ServerDbContext Database { get; }

    Task CommitAsync(CancellationToken cancellationToken);
}

public interface IDatabaseUnitOfWorkFactory
{
    Task<IDatabaseUnitOfWork> SetupAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Runs <paramref name="work"/> in a unit of work of its own and commits it.
    /// </summary>
    Task<T> UseAsync<T>(Func<IDatabaseUnitOfWork, Task<T>> work, CancellationToken cancellationToken);
}
