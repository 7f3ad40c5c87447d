namespace Oblatix.ManicTime.Server.Database;

/// <summary>
/// Gives units of work on the lifetime scope's database, so they take part in its transaction.
/// </summary>
public class DatabaseUnitOfWorkFactory(ServerDbContext database) : IDatabaseUnitOfWorkFactory
{
    public Task<IDatabaseUnitOfWork> SetupAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult<IDatabaseUnitOfWork>(new UnitOfWork(database));
    }

    public async Task<T> UseAsync<T>(Func<IDatabaseUnitOfWork, Task<T>> work, CancellationToken cancellationToken)
    {
        using var unitOfWork = await SetupAsync(cancellationToken);
        var result = await work(unitOfWork);
        await unitOfWork.CommitAsync(cancellationToken);

        return result;
    }

    private sealed class UnitOfWork(ServerDbContext database) : IDatabaseUnitOfWork
    {
        public ServerDbContext Database { get; } = database;

        public async Task CommitAsync(CancellationToken cancellationToken)
        {
            await Database.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// The database belongs to the lifetime scope, which disposes it.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
