/*
 * Keeps users' notifications in the Notifications set. Its one operation deletes all of a user's
 * notifications straight in the database, without loading them or calling SaveChanges.
 */
using Microsoft.EntityFrameworkCore;
using Oblatix.ManicTime.Server.Database;

namespace Oblatix.ManicTime.Server.Notifications;

/// <summary>
/// A notification shown to a user.
/// </summary>
public class Notification
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string Text { get; set; } = "";
}

public class NotificationService(ServerDbContext database)
{
    public async Task DeleteAllForUser(int userId, CancellationToken cancellationToken)
    {
        await database.Notifications.Where(notification => notification.UserId == userId).ExecuteDeleteAsync(cancellationToken);
    }
}
