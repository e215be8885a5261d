using System;
using System.Threading.Tasks;

namespace JALRATO.Services.Cache
{
    /// <summary>A cache: a value asked for by key is made once by the given function and served from the cache afterwards.</summary>
    public interface ICacheService
    {
        T GetOrCreate<T>(string pKey, Func<T> GetItem);
        Task<T> GetOrCreateAsync<T>(string pKey, Func<Task<T>> GetItemAsync);
        /// <summary>Removes one key, or every key under a prefix when the key ends with "*".</summary>
        void Remove(string pKey);
        Task RemoveAsync(string pKey);
    }

    public interface ICacheServiceFactory
    {
        ICacheService GetCacheService(string pKey);
    }
}
