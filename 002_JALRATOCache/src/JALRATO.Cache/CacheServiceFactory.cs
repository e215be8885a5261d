/*
 * Picks the cache backend for a key. Keys beginning with "F:" get a file-backed
 * LocalFile.CacheManager, created once per factory instance. Every other key, null included, gets
 * the in-memory SharedMemory.CacheManager.
 */
using JALRATO.Cache.SharedMemory;
using JALRATO.Services.Cache;

namespace JALRATO.Cache
{
    class CacheServiceFactory : ICacheServiceFactory
    {
        ICacheService ICacheServiceFactory.GetCacheService(string pKey)
        {
            if (pKey != null && pKey.StartsWith("F:")) return _fileCacheService ??= new LocalFile.CacheManager();
            if (_cacheService == null)
            {
                lock (_lock)
                {
                    _cacheService = new CacheManager();
                }
            }
            return _cacheService;
        }

        private ICacheService _MSMemCacheService;
        private ICacheService _fileCacheService;
        private static object _lock = new object();
        /// <summary>
        /// This field is static, so every factory instance returns the same memory cache, including
        /// the throwaway factory that ModuleRegister.RemoveMemoryCache builds.
        /// </summary>
        private static ICacheService _cacheService;
        private ICacheService GetMemCache()
        {
            if (_cacheService == null)
            {
                lock (_lock)
                {
                    _cacheService = new CacheManager();
                }
            }
            return _cacheService;
        }
    }
}
