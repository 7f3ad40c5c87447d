namespace Oblatix.ManicTime.Server.Database;

/// <summary>
/// Work on the database that is stored, as one transaction, by <see cref="CommitAsync"/>; disposed
/// without it, nothing is stored.
/// </summary>
public interface IDatabaseUnitOfWork : IDisposable
{
    ServerDbContext Database { get; }

    Task CommitAsync(CancellationToken cancellationToken);
}

public interface IDatabaseUnitOfWorkFactory
{
    Task<IDatabaseUnitOfWork> SetupAsync(CancellationToken cancellationToken);
}
