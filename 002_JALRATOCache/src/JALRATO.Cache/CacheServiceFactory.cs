using JALRATO.Cache.SharedMemory;
using JALRATO.Services.Cache;

namespace JALRATO.Cache
{
    class CacheServiceFactory : ICacheServiceFactory
    {
        ICacheService ICacheServiceFactory.GetCacheService(string pKey)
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

        private ICacheService _MSMemCacheService;
        private object _lock = new object();
        private ICacheService _cacheService;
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
