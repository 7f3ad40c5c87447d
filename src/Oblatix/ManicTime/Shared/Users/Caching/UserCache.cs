using System.Collections.Concurrent;

namespace Oblatix.ManicTime.Shared.Users.Caching;

/// <summary>
/// The users in memory, kept up to date by every save, so a request's token is checked without the
/// database.
/// </summary>
public class UserCache
{
    private readonly ConcurrentDictionary<int, ServerUser> _users = new();

    public ServerUser? GetByAccessToken(string encryptedToken)
    {
        return _users.Values.FirstOrDefault(user => user.Token == encryptedToken);
    }

    public IEnumerable<ServerUser> GetAll() => _users.Values;

    public void Set(ServerUser user)
    {
        _users[user.UserId] = user;
    }

    public void Remove(int userId)
    {
        _users.TryRemove(userId, out _);
    }
}
