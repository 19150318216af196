// Stand-in for the host platform's cache, which can't be had here.
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using VelraTro.Caching;

namespace VelraTro.Caching
{
    public enum ExpirationMode
    {
        LazyExpiration
    }
}

namespace Microsoft.Extensions.Caching
{
    public interface ICache
    {
        Task<T> RetrieveAsync<T>(string key);

        Task StoreAsync<T>(string key, T value);

        Task StoreAsync<T>(string key, T value, ExpirationMode mode, TimeSpan expiration);
    }

    /// <summary>
    /// The cache over IMemoryCache; a missing key gives default(T).
    /// </summary>
    public class InMemoryCache : ICache
    {
        private readonly IMemoryCache _memoryCache;

        public InMemoryCache(IMemoryCache memoryCache)
        {
            _memoryCache = memoryCache;
        }

        public Task<T> RetrieveAsync<T>(string key)
        {
            return Task.FromResult(_memoryCache.TryGetValue(key, out T value) ? value : default);
        }

        public Task StoreAsync<T>(string key, T value)
        {
            _memoryCache.Set(key, value);
            return Task.CompletedTask;
        }

        public Task StoreAsync<T>(string key, T value, ExpirationMode mode, TimeSpan expiration)
        {
            _memoryCache.Set(key, value, expiration);
            return Task.CompletedTask;
        }
    }
}
