using Microsoft.EntityFrameworkCore;

namespace Oblatix.ManicTime.Server.Database;

/// <summary>
/// Gives units of work on a context of their own.
/// </summary>
public class DatabaseUnitOfWorkFactory(DbContextOptions<ServerDbContext> options) : IDatabaseUnitOfWorkFactory
{
    public Task<IDatabaseUnitOfWork> SetupAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult<IDatabaseUnitOfWork>(new UnitOfWork(new ServerDbContext(options)));
    }

    private sealed class UnitOfWork(ServerDbContext database) : IDatabaseUnitOfWork
    {
        public ServerDbContext Database { get; } = database;

        public async Task CommitAsync(CancellationToken cancellationToken)
        {
            await Database.SaveChangesAsync(cancellationToken);
        }

        public void Dispose()
        {
            Database.Dispose();
        }
    }
}
