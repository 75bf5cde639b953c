// Stand-in for the maker's Peldera.Distributed.Cache library: a distributed cache kept in memory, honouring expiry.
using System.Collections.Concurrent;

namespace Peldera.Distributed.Cache;

public interface IDistributedCacheProvider
{
    Task<T> GetValue<T>(string key, TimeSpan? keyExpirationTime = null);
    Task<bool> PutValue<T>(string key, T value, TimeSpan keyExpirationTime);
    Task<bool> RemoveKey(string key);
}

public sealed class InMemoryDistributedCacheProvider : IDistributedCacheProvider
{
    private readonly ConcurrentDictionary<string, (object? Value, DateTime ExpiresAt)> _entries = new();

    // A given expiration time renews the key's expiry on read.
    public Task<T> GetValue<T>(string key, TimeSpan? keyExpirationTime = null)
    {
        if (!_entries.TryGetValue(key, out var entry) || entry.ExpiresAt <= DateTime.UtcNow)
        {
            _entries.TryRemove(key, out _);
            return Task.FromResult<T>(default!);
        }

        if (keyExpirationTime.HasValue)
        {
            _entries[key] = (entry.Value, DateTime.UtcNow + keyExpirationTime.Value);
        }
        return Task.FromResult((T)entry.Value!);
    }

    public Task<bool> PutValue<T>(string key, T value, TimeSpan keyExpirationTime)
    {
        _entries[key] = (value, DateTime.UtcNow + keyExpirationTime);
        return Task.FromResult(true);
    }

    public Task<bool> RemoveKey(string key) => Task.FromResult(_entries.TryRemove(key, out _));
}
