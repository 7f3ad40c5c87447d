using System.Collections.Concurrent;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Oblatix.ManicTime.Shared.Settings;

namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// Keeps one JSON document per settings scope under &lt;DataDir&gt;/Settings/. Server-level values
/// come from the "Server" configuration section.
/// </summary>
public class GlobalAppSettings(IConfiguration configuration)
{
    private static readonly string GlobalScope = SettingsScopes.Global.Key;

    private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });

    private readonly IConfiguration _configuration = configuration;
    /// <summary>
    /// Load parses each scope's file only once; after that only StoreAsync replaces the entry, so
    /// later edits to the file on disk are not picked up.
    /// </summary>
    private readonly ConcurrentDictionary<string, JObject> _documents = new();
    /// <summary>
    /// One single-slot semaphore per scope, created on first use and never removed, so a scope has
    /// at most one open updater at a time.
    /// </summary>
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _scopeLocks = new();
    /// <summary>
    /// Always accessed under a lock on the list itself.
    /// </summary>
    private readonly List<Action<IGlobalAppSettingsSnapshot>> _subscribers = [];

    public IGlobalAppSettingsSnapshot GetSnapshot()
    {
        return new Snapshot(this, Load(GlobalScope));
    }

    public IGlobalAppSettingsSnapshot GetSnapshotForGlobalScope()
    {
        return GetSnapshot();
    }

    public Task<IGlobalAppSettingsUpdater> GetUpdaterForGlobalScopeAsync(CancellationToken cancellationToken = default)
    {
        return GetUpdaterAsync(cancellationToken: cancellationToken);
    }

    /// <summary>
    /// An updater of the last, most specific, of <paramref name="scopes"/> (Global when none are
    /// given). It waits for the scope's previous updater to be disposed, at most
    /// <paramref name="lockTimeout"/> when one is given.
    /// </summary>
    public async Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(IEnumerable<SettingsScope>? scopes = null, TimeSpan? lockTimeout = null, CancellationToken cancellationToken = default)
    {
        // Only the last scope is used and earlier ones are ignored. A null or empty list, or a
        // null key, falls back to Global.
        var scope = scopes?.LastOrDefault()?.Key ?? GlobalScope;
        var scopeLock = _scopeLocks.GetOrAdd(scope, _ => new SemaphoreSlim(1, 1));
        // Without a timeout this waits indefinitely. Cancellation throws before the lock is taken;
        // a timeout makes WaitAsync return false.
        if (await scopeLock.WaitAsync(lockTimeout ?? Timeout.InfiniteTimeSpan, cancellationToken).ConfigureAwait(false) == false)
        {
            throw new TimeoutException($"The settings of {scope} are being updated.");
        }

        // The updater edits a deep copy, so snapshots that share the cached document see nothing
        // until commit.
        return new Updater(this, scope, (JObject)Load(scope).DeepClone(), scopeLock);
    }

    /// <summary>
    /// Calls <paramref name="onChanged"/> with the new Global snapshot after each commit, until the
    /// returned subscription is disposed.
    /// </summary>
    public IDisposable Subscribe(Action<IGlobalAppSettingsSnapshot> onChanged)
    {
        lock (_subscribers)
        {
            _subscribers.Add(onChanged);
        }

        // Remove drops the first equal delegate, so a handler subscribed twice needs both
        // subscriptions disposed.
        return new Subscription(() =>
        {
            lock (_subscribers)
            {
                _subscribers.Remove(onChanged);
            }
        });
    }

    private JObject Load(string scope)
    {
        return _documents.GetOrAdd(scope, _ =>
        {
            var path = GetPath(scope);

            // A missing file yields an empty document, and malformed JSON throws from
            // JObject.Parse. Under concurrent first access GetOrAdd may parse more than once, but
            // it keeps a single result.
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        });
    }

    private async Task StoreAsync(string scope, JObject document, CancellationToken cancellationToken)
    {
        var path = GetPath(scope);
        // Creates the Settings folder on the first write.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);

        // Written beside the file and moved over it, so a reader never sees half a document.
        var temporaryPath = path + ".tmp";
        await File.WriteAllTextAsync(temporaryPath, document.ToString(), cancellationToken).ConfigureAwait(false);
        File.Move(temporaryPath, path, overwrite: true);

        // The cache gets its own copy, so further Set calls on the still-open updater do not reach
        // snapshots before the next commit.
        _documents[scope] = (JObject)document.DeepClone();

        // Only commits to the Global scope notify subscribers.
        if (scope == GlobalScope)
        {
            Action<IGlobalAppSettingsSnapshot>[] subscribers;
            lock (_subscribers)
            {
                // The list is copied under the lock so that handlers can subscribe or unsubscribe
                // while they run, and the lock is not held during the calls.
                subscribers = [.. _subscribers];
            }

            var snapshot = GetSnapshot();
            foreach (var subscriber in subscribers)
            {
                // A throwing handler stops the remaining ones and fails CommitAsync, even though
                // the file and the cache are already updated.
                subscriber(snapshot);
            }
        }
    }

    private string GetPath(string scope)
    {
        return Path.Combine(DataDir(), "Settings", scope + ".json");
    }

    private string DataDir()
    {
        // A relative value, including the default "data", is resolved against the process's
        // current directory.
        return Path.GetFullPath(_configuration["Server:DataDir"] ?? "data");
    }

    private class Snapshot(GlobalAppSettings settings, JObject document) : IGlobalAppSettingsSnapshot
    {
        protected GlobalAppSettings Settings { get; } = settings;

        protected JObject Document { get; } = document;

        public string DataDir()
        {
            return Settings.DataDir();
        }

        public string AuthenticationType()
        {
            return Settings._configuration["Server:AuthenticationType"] ?? "ManicTime";
        }

        public bool MultitenancyEnabled()
        {
            // GetValue<bool> gives false when the key is absent.
            return Settings._configuration.GetValue<bool>("Server:Multitenancy");
        }

        public T? Get<T>(string path)
        {
            var token = Document.SelectToken(path);

            // A missing path and an explicit JSON null both give default(T).
            return token == null || token.Type == JTokenType.Null ? default : token.ToObject<T>();
        }
    }

    private sealed class Updater(GlobalAppSettings settings, string scope, JObject document, SemaphoreSlim scopeLock)
        : Snapshot(settings, document), IGlobalAppSettingsUpdater
    {
        private bool _disposed;

        public void Set(string path, object? value)
        {
            // The path is split on dots. "screenshots.enabled" walks to, or creates, the
            // "screenshots" object and then sets "enabled" on it.
            var names = path.Split('.');
            var parent = Document;
            foreach (var name in names[..^1])
            {
                // A non-object value in the way is replaced by an empty object, and its old value
                // is lost.
                if (parent[name] is not JObject child)
                {
                    parent[name] = child = new JObject();
                }

                parent = child;
            }

            // A null is stored as an explicit JSON null, not removed. The camel-case serializer
            // stores record properties as "keepDays" and similar names.
            parent[names[^1]] = value == null ? JValue.CreateNull() : JToken.FromObject(value, Serializer);
        }

        public IReadOnlyList<string> GetAllRootKeys()
        {
            return [.. Document.Properties().Select(property => property.Name)];
        }

        public bool Delete(string path)
        {
            // This path is JSONPath for SelectToken, unlike the plain dot-split used by Set.
            // Removing the owning property drops both the key and its value.
            var token = Document.SelectToken(path);
            if (token?.Parent is JProperty property)
                property.Remove();
            else
                token?.Remove();

            // True when the path matched something.
            return token != null;
        }

        public Task CommitAsync(CancellationToken cancellationToken = default)
        {
            // Commit does not release the scope lock; the updater can keep editing and commit
            // again until it is disposed.
            return Settings.StoreAsync(scope, Document, cancellationToken);
        }

        public void Dispose()
        {
            // Guarded so that repeated disposal releases the semaphore only once.
            if (_disposed == false)
            {
                _disposed = true;
                scopeLock.Release();
            }
        }
    }

    private sealed class Subscription(Action unsubscribe) : IDisposable
    {
        public void Dispose()
        {
            unsubscribe();
        }
    }
}
