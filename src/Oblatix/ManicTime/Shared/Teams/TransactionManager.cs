using Oblatix.ManicTime.Server.Database;

namespace Oblatix.ManicTime.Shared.Teams;

/// <summary>
/// Transactions on the lifetime scope's database, so that every store used in the scope takes part.
/// </summary>
public class TransactionManager(ServerDbContext database)
{
    public async Task<Transaction> BeginTransactionAsync(CancellationToken cancellationToken)
    {
        return new Transaction(await database.Database.BeginTransactionAsync(cancellationToken));
    }

    /// <summary>
    /// Stores its work on <see cref="ConfirmAsync"/>; disposed without it, rolls it back.
    /// </summary>
    public sealed class Transaction(Microsoft.EntityFrameworkCore.Storage.IDbContextTransaction transaction) : IDisposable
    {
        public Task ConfirmAsync(CancellationToken cancellationToken) => transaction.CommitAsync(cancellationToken);

        public void Dispose() => transaction.Dispose();
    }
}
